using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Job 43's flee: a monster tapped and walked to starts a battle whose target panel offers to flee.</summary>
public class FleeTests
{
	const string Player = "勇者_900000";

	static dynamic Static(Game game, string type, string member)
	{
		AssemblyLoadContext context = (AssemblyLoadContext)typeof(Game).GetField("context", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
		Type t = context.Assemblies.First(a => a.GetName().Name == "Game").GetType(type);
		return t.GetField(member, BindingFlags.Public | BindingFlags.Static).GetValue(null);
	}

	/// <summary>Where the scene's root objects whose name starts so stand: x, z.</summary>
	static List<float[]> Find(Game game, string prefix)
	{
		List<float[]> list = new List<float[]>();
		foreach (string line in game.Tree().Split('\n'))
		{
			Match m = Regex.Match(line, @"^(\S+) .* at \(([-\d.]+), [-\d.]+, ([-\d.]+)\)");
			if (m.Success && m.Groups[1].Value.StartsWith(prefix))
				list.Add(new[] { float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture) });
		}
		return list;
	}

	/// <summary>Taps the screen where the ground point (x, z) shows (as FlowTests does).</summary>
	static Game TapGround(Game game, float x, float z)
	{
		Match m = Regex.Match(game.Tree("Main Camera"), @"at \(([-\d.]+), ([-\d.]+), ([-\d.]+)\)");
		Func<int, double> cam = i => double.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture);
		float[] me = Find(game, Player)[0];
		double a = Math.Atan2(cam(2) - 1.5, me[1] - cam(3)), dx = x - cam(1), dy = -cam(2), dz = z - cam(3);
		double vy = Math.Cos(a) * dy + Math.Sin(a) * dz, vz = -Math.Sin(a) * dy + Math.Cos(a) * dz;
		double f = 640 / Math.Tan(Math.PI / 6);
		return game.Run(string.Format(CultureInfo.InvariantCulture, "tap {0:F0} {1:F0}", 360 + dx * f / vz, 640 + vy * f / vz));
	}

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
			float[] bat = Find(game, "地宫蝙蝠_")[0];
			TapGround(game, bat[0], bat[1]).Run("frames 60");
			Assert.True((bool)Static(game, "MySceneManager", "sceneCore").isInBattle);
			Assert.Contains("FightInfo/Txt_guaiwumingcheng: 地宫蝙蝠", game.Show("MainGUI(Clone)/FubenInfo"));
			game.Run("click FubenInfo/FightInfo/Btn_taopao", "frames 5");
			Assert.False((bool)Static(game, "MySceneManager", "sceneCore").isInBattle);
			Assert.DoesNotContain("FightInfo", game.Show("MainGUI(Clone)/FubenInfo"));
			// and walks back to where he stood when the battle began
			dynamic from = Static(game, "SceneLayout", "curr_enter_battle_pos");
			float[] me = Find(game.Run("frames 90"), Player)[0];
			Assert.True(Math.Abs(me[0] - (float)from.x) + Math.Abs(me[1] - (float)from.z) < 0.5f);
		}
	}
}
