using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using Xunit;
using static Play;

/// <summary>The flee: a monster tapped and walked to starts a battle whose target panel offers to flee.</summary>
public class FleeTests
{

	[Fact]
	public void TheTappedMonsterShowsInTheFightPanelWhoseFleeButtonLeavesTheBattle()
	{
		using (Game game = new Game())
		{
			// into chapter 101 and through its first portal to the bats' layer
			game.NewGame().Walk(0, -1, 25).Run("click Btn_digongdown", "frames 3", "click Scroll_00", "frames 100");
			float[] portal = Find(game, "传送门_")[0];
			TapGround(game, portal[0], portal[1]).Run("frames 250", "click QuestionGUI(Clone)/Btn_queren", "frames 60", "tap 700 1200", "frames 10", "tap 700 1200", "frames 10");
			Assert.DoesNotContain("FightInfo", game.Show("MainGUI(Clone)/FubenInfo"));
			// The player's position is taken before the bat is tapped, because the flee is
			// expected to bring him back here.
			float[] bat = Find(game, "地宫蝙蝠_")[0], from = Find(game, Play.Player)[0];
			TapGround(game, bat[0], bat[1]).Run("frames 60");
			Assert.True((bool)Static(game, "MySceneManager", "sceneCore").isInBattle);
			Assert.Contains("FightInfo/Txt_guaiwumingcheng: 地宫蝙蝠", game.Show("MainGUI(Clone)/FubenInfo"));
			// fled from within a strike
			game.Run("click FubenInfo/Skill_List/item(Clone)/Btn_click", "frames 3", "click FubenInfo/FightInfo/Btn_taopao", "frames 5");
			Assert.False((bool)Static(game, "MySceneManager", "sceneCore").isInBattle);
			Assert.DoesNotContain("FightInfo", game.Show("MainGUI(Clone)/FubenInfo"));
			// and walks back to where he stood when the battle began
			float[] me = Find(game.Run("frames 95"), Play.Player)[0];
			// Manhattan distance under half a unit on x and z, so a small overshoot on the walk
			// back still passes.
			Assert.True(Math.Abs(me[0] - from[0]) + Math.Abs(me[1] - from[1]) < 0.5f);
		}
	}
}
