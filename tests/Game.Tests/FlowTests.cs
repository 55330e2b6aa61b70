using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using Xunit;
using static Play;

/// <summary>Chests, runes, traps, npcs, gold bags, next layer, death and relive, back to town, continue, map.
/// The harvest panel needs the PackageGUI view (the bag's slots and tabs) that the items work ships.</summary>
public class FlowTests
{

	/// <summary>A new game walks to the gate and enters chapter 101: the mystery-store layer.</summary>
	static Game EnterChapter(Game game)
	{
		game.NewGame().Walk(0, -1, 25);
		return game.Run("click Btn_digongdown", "frames 3", "click Scroll_00", "frames 100");
	}

	static int Gold(Game game)
	{
		// Reads the digits after ": " in what show prints for the gold text. A text without that
		// pattern fails the test at int.Parse.
		return int.Parse(Regex.Match(game.Show("MainGUI(Clone)/FubenInfo/PlayerAttrList/Txt_jinbishuzhi"), @": (\d+)").Groups[1].Value);
	}

	static int Hp(Game game)
	{
		// Reads the digits between '>' and '/', the current value of a "current/max" text, so
		// ">585/785" gives 585.
		return int.Parse(Regex.Match(game.Show("MainGUI(Clone)/FubenInfo/PlayerAttrList/Txt_xueliangshuzhi"), @">(\d+)/").Groups[1].Value);
	}

	[Fact]
	public void TheStoreLayersNpcOpensTheMysteryStore()
	{
		using (Game game = new Game())
		{
			EnterChapter(game);
			Assert.Contains("地宫秘市", game.Show("MainGUI(Clone)/FubenInfo/Txt_xaoiditumingcheng"));
			WalkTo(game, "OpenUITrigger::npc_shenmi_shangren");
			Assert.Contains("MysteryStoreGUI(Clone)", game.Tree("UIManager"));
		}
	}

	[Fact]
	public void ThePortalAsksThenLoadsTheNextLayerWhoseTableOpensItsScreen()
	{
		using (Game game = new Game())
		{
			EnterChapter(game);
			WalkTo(game, "传送门_");
			Assert.Contains("是否进入下一层?", game.Show("QuestionGUI(Clone)"));
			game.Run("click QuestionGUI(Clone)/Btn_queren", "frames 200");
			Assert.Contains("地宫1层", game.Show("MainGUI(Clone)/FubenInfo/Txt_xaoiditumingcheng"));
			Assert.NotEmpty(Find(game, "box::"));
			// the enchant table of this layer opens its screen as the npc does
			WalkTo(game, "OpenUITrigger::fumotai");
			Assert.Contains("EnchantGUI(Clone)", game.Tree("UIManager"));
		}
	}

	[Fact]
	public void AChestThatCostsAsksThenPaysAndGivesItsContents()
	{
		using (Game game = new Game())
		{
			NextLayer(NextLayer(EnterChapter(game)));
			Assert.Contains("地宫2层", game.Show("MainGUI(Clone)/FubenInfo/Txt_xaoiditumingcheng"));
			WalkTo(game, "box::bx_tongxiang");
			Assert.Contains("是否花费200黄金开启宝箱?", game.Show("QuestionGUI(Clone)"));
			int gold = Gold(game);
			game.Run("click QuestionGUI(Clone)/Btn_queren", "frames 20");
			// 200 paid, 400 given (luck 0-49)
			Assert.Equal(gold + 200, Gold(game));
			Assert.DoesNotContain("QuestionGUI(Clone)", game.Tree("UIManager"));
		}
	}

	/// <summary>Layer 2 of chapter 101 with its gold chest opened: 1403 gold where 1000 was brought in.</summary>
	static Game LayerTwoWithTheChestOpened(Game game)
	{
		// EnterChapter stops at the store layer, one NextLayer reaches 地宫1层 and a second reaches
		// 地宫2层.
		NextLayer(NextLayer(EnterChapter(game)));
		return WalkTo(game, "box::bx_tongxiang").Run("click QuestionGUI(Clone)/Btn_queren", "frames 20");
	}

	/// <summary>Double-clicks the back-to-town scroll (third of the consumables) and answers yes: the harvest panel.</summary>
	static Game UseTheScroll(Game game)
	{
		float[] me = Find(game, Play.Player)[0];
		TapGround(game, me[0], me[1]).Run("frames 3");
		game.Run("click MainGUI(Clone)/FubenInfo/Tg_gjl_zankai", "frames 30");
		// The scroll count must be 2 before use, since the record afterwards is checked for one
		// scroll spent.
		Assert.Contains("Props_List/Scroll_02/Txt_number: 2", game.Show("MainGUI(Clone)/FubenInfo/Props_module"));
		// Both clicks run with no frames between them, so they arrive as one double-click.
		game.Run("click Props_List/Scroll_02/Btn_click", "click Props_List/Scroll_02/Btn_click", "frames 5");
		Assert.Contains("确认返回小镇？", game.Show("QuestionGUI(Clone)"));
		return game.Run("click QuestionGUI(Clone)/Btn_queren", "frames 20");
	}

	[Fact]
	public void LayersCountForMissionsAndTheScrollKeepsRunesGoldAndOnlyGoldQualityItems()
	{
		using (Game game = new Game())
		{
			Assert.Contains("到达第一章第3层", EnterChapter(game).Show("Mission_List"));
			NextLayer(NextLayer(game));
			// the gold chest of layer 2 gives two 魔法药水 and a 力量附魔石, not of gold quality
			WalkTo(game, "box::bx_tongxiang").Run("click QuestionGUI(Clone)/Btn_queren", "frames 20");
			NextLayer(game);
			Assert.Contains("地宫3层", game.Show("MainGUI(Clone)/FubenInfo/Txt_xaoiditumingcheng"));
			// the mission that counts layers is done and the next one drawn
			string missions = game.Run("click MainGUI(Clone)/FubenInfo/Tg_gjl_renwusuohui", "frames 30").Show("Mission_List");
			Assert.DoesNotContain("到达第一章第3层", missions);
			Assert.Contains("镀金装备 1次", missions);
			WalkTo(game, "rune::");
			Assert.Empty(Find(game, "rune::"));
			// 生命符印: max HP +200
			Assert.Contains("/785", game.Show("MainGUI(Clone)/FubenInfo/PlayerAttrList/Txt_xueliangshuzhi"));
			UseTheScroll(game);
			string harvest = game.Show("PackageGUI(Clone)/HarvestItem");
			Assert.Contains("Rune_List/item(Clone)/Txt_number: X 1", harvest);
			int found = int.Parse(Regex.Match(harvest, @"Txt_huangjinshuzhi: (\d+)").Groups[1].Value);
			// The chest alone gave 400, so anything found on the layers only raises this.
			Assert.True(found >= 400);
			game.Run("click HarvestItem/Btn_fanhui", "frames 100");
			// 1000 brought in, what was found, 200 paid for the chest
			Assert.Contains("Txt_jinbishuliang: " + (1000 + found - 200), game.Show("MainGUI(Clone)/SceneInfo"));
			game.Run("quit");
			Assert.Equal("3,1", game.Record()["rune_state"]);
			// the chest's potions and stone are not of gold quality and stay behind; one scroll is spent
			Assert.Equal("1010,5,0|1012,3,0|1013,1,1", game.Record()["props_state"]);
			// Going home by scroll ends the chapter, so there is nothing left to continue.
			Assert.Equal("0", game.Record()["exist_continue_chapter"]);
		}
	}

	[Fact]
	public void ARuneBroughtHomeIsNotGivenAgainWhenTheNextChapterIsContinued()
	{
		using (Game game = new Game())
		{
			WalkTo(NextLayer(LayerTwoWithTheChestOpened(game)), "rune::").Run("quit");
			// Answering yes to the continue question resumes the chapter where the rune was taken.
			game.Start().Run("click LoginGUI(Clone)", "frames 40", "click QuestionGUI(Clone)/Btn_queren", "frames 200");
			UseTheScroll(game).Run("click HarvestItem/Btn_fanhui", "frames 100");
			string hp = game.Walk(0, -1, 25).Run("click Btn_digongdown", "frames 3", "click Scroll_00", "frames 100").Show("PlayerAttrList/Txt_xueliangshuzhi");
			game.Run("quit").Start().Run("click LoginGUI(Clone)", "frames 40", "click QuestionGUI(Clone)/Btn_queren", "frames 200");
			// If the rune's bonus were given again on continuing, the HP text would differ from
			// the one read before quitting.
			Assert.Equal(hp, game.Show("PlayerAttrList/Txt_xueliangshuzhi"));
		}
	}

	[Fact]
	public void QuittingInAChapterContinuesItsLayerAtTheNextStart()
	{
		using (Game game = new Game())
		{
			LayerTwoWithTheChestOpened(game);
			int hp = Hp(game), gold = Gold(game);
			game.Run("quit");
			// Quitting inside a chapter leaves it marked for continuing, and the next start asks
			// about it.
			Assert.Equal("1", game.Record()["exist_continue_chapter"]);
			game.Start().Run("click LoginGUI(Clone)", "frames 40");
			Assert.Contains("检测到有中断存档,是否继续?", game.Show("QuestionGUI(Clone)"));
			game.Run("click QuestionGUI(Clone)/Btn_queren");
			// Polls at most 40 × 5 = 200 frames until the layer name shows, instead of waiting a
			// fixed time.
			for (int i = 0; i < 40 && !game.Show("MainGUI(Clone)/FubenInfo/Txt_xaoiditumingcheng").Contains("地宫"); i++)
				game.Run("frames 5");
			Assert.Contains("地宫2层", game.Show("MainGUI(Clone)/FubenInfo/Txt_xaoiditumingcheng"));
			Assert.Equal(hp, Hp(game));
			Assert.Equal(gold, Gold(game));
			Assert.NotEmpty(Find(game, "box::bx_tongxiang"));
			// the opened chest stays open: walking to it asks nothing
			WalkTo(game, "box::bx_tongxiang");
			Assert.DoesNotContain("QuestionGUI(Clone)", game.Tree("UIManager"));
		}
	}

	[Fact]
	public void DroppingTheInterruptedChapterRollsTheRecordBack()
	{
		using (Game game = new Game())
		{
			LayerTwoWithTheChestOpened(game).Run("quit");
			// Refusing to continue does not drop the chapter yet; a second question must confirm
			// it.
			game.Start().Run("click LoginGUI(Clone)", "frames 40", "click QuestionGUI(Clone)/Btn_quxiao", "frames 5");
			Assert.Contains("上次进度将会丢失，确定不继续？", game.Show("QuestionGUI(Clone)"));
			game.Run("click QuestionGUI(Clone)/Btn_queren", "frames 20", "quit");
			Assert.Equal("0", game.Record()["exist_continue_chapter"]);
			game.Start().Run("click LoginGUI(Clone)", "frames 40");
			Assert.DoesNotContain("QuestionGUI(Clone)", game.Tree("UIManager"));
			Assert.Contains("Txt_jinbishuliang: 1000", game.Show("MainGUI(Clone)/SceneInfo"));
		}
	}

	[Fact]
	public void TheMiniMapOpensTheMapWhichZoomsAndClosesOnATapOutside()
	{
		using (Game game = new Game())
		{
			EnterChapter(game).Run("click MainGUI(Clone)/FubenInfo/MiniMap", "frames 5");
			Assert.Contains("MapGUI(Clone)", game.Tree("UIManager"));
			game.Run("click MapGUI(Clone)/Tog_fangda", "frames 5");
			Assert.Contains("MapGUI(Clone)", game.Tree("UIManager"));
			game.Run("tap 700 1200", "frames 5");
			Assert.DoesNotContain("MapGUI(Clone)", game.Tree("UIManager"));
		}
	}

	/// <summary>Enters the chapter and goes down to layer n (11: the boss layer), walking again to a portal not reached.</summary>
	static Game ToLayer(Game game, int n)
	{
		// The first NextLayer reaches layer 1, and the loop goes down n - 1 more layers.
		NextLayer(EnterChapter(game));
		for (int i = 1; i < n; i++)
		{
			string layer = game.Show("MainGUI(Clone)/FubenInfo/Txt_xaoiditumingcheng");
			// If the layer name is unchanged, the portal was not reached (for instance the player
			// died), so one more try is made. There is only one retry per layer.
			if (Relive(NextLayer(game)).Show("MainGUI(Clone)/FubenInfo/Txt_xaoiditumingcheng") == layer)
				Relive(NextLayer(game));
		}
		return game;
	}

	/// <summary>Relives for diamonds if the monsters killed the player.</summary>
	static Game Relive(Game game)
	{
		// Without a death the game is returned untouched, so this can follow any step.
		return Dead(game) ? game.Run("click Fuhuo_List/Btn_fuhuo", "frames 10") : game;
	}

	[Fact]
	public void WalkingOverAGoldBagPicksItsGoldUp()
	{
		using (Game game = new Game())
		{
			ToLayer(game, 7);
			Assert.NotEmpty(Find(game, "ColliectionTrigger::jinbidai"));
			Assert.Contains("地宫7层", game.Show("MainGUI(Clone)/FubenInfo/Txt_xaoiditumingcheng"));
			int gold = Gold(game);
			// At most three attempts, reliving between them, since monsters on the way may kill
			// the player.
			for (int i = 0; i < 3 && Find(game, "ColliectionTrigger::jinbidai").Count > 0; i++)
				Relive(WalkTo(game, "ColliectionTrigger::jinbidai", 400));
			Assert.Empty(Find(game, "ColliectionTrigger::jinbidai"));
			// a bag of chapter 101 holds 100-300 gold
			Assert.InRange(Gold(game) - gold, 100, 300);
		}
	}

	[Fact]
	public void SteppingOnATrapHurts()
	{
		using (Game game = new Game())
		{
			NextLayer(NextLayer(EnterChapter(game)));
			int hp = Hp(game);
			WalkTo(game, "trap::xj_dici");
			Assert.True(Hp(game) < hp);
		}
	}

	[Fact]
	public void DeathOffersReliveForDiamondsByReliveCount()
	{
		using (Game game = new Game())
		{
			Killed(NextLayer(EnterChapter(game)));
			Assert.Contains("Btn_fuhuo/Txt_xiaohao: 10", game.Show("ReliveGUI(Clone)"));
			game.Run("click Fuhuo_List/Btn_fuhuo", "frames 10");
			Assert.DoesNotContain("ReliveGUI(Clone)", game.Tree("UIManager"));
			// 585 is the HP after reliving, the same figure the max HP sits at before the +200
			// rune (785).
			Assert.Equal(585, Hp(game));
			game.Run("quit");
			// relive count (7th field) now 2: the next relive costs 20 (ti_peizhi 1,10|2,20|3,40|4,80)
			Assert.Equal("2", game.Record()["continue_scene_state"].Split('|')[6]);
			game.Start().Run("click LoginGUI(Clone)", "frames 40", "click QuestionGUI(Clone)/Btn_quxiao", "frames 5", "click QuestionGUI(Clone)/Btn_queren", "frames 20", "quit");
			// the chapter dropped: gold rolled back, the diamonds paid stay paid
			game.Start().Run("click LoginGUI(Clone)", "frames 40");
			Assert.Contains("Txt_jinbishuliang: 1000", game.Show("MainGUI(Clone)/SceneInfo"));
			// 100 diamonds at the start minus the 10 paid. The relive cost stays spent even though
			// the chapter rolled back.
			Assert.Contains("Txt_zuanshishuliang: 90", game.Show("MainGUI(Clone)/SceneInfo"));
		}
	}

	[Fact]
	public void AChapterQuitDeadContinuesDeadThenTheCountdownLeavesForTown()
	{
		using (Game game = new Game())
		{
			Killed(NextLayer(EnterChapter(game))).Run("quit");
			// The 8th field records that the player was dead when the game quit.
			Assert.Equal("1", game.Record()["continue_scene_state"].Split('|')[7]);
			game.Start().Run("click LoginGUI(Clone)", "frames 40", "click QuestionGUI(Clone)/Btn_queren", "frames 200");
			Assert.Contains("Btn_fuhuo/Txt_xiaohao: 10", game.Show("ReliveGUI(Clone)"));
			// the countdown runs out: no more relive, only the way back to town, which drops the chapter
			game.Run("frames 300");
			Assert.Contains("Btn_fuhuo [inactive]", game.Tree("ReliveGUI(Clone)"));
			game.Run("tap 10 10", "frames 60");
			Assert.Contains("Txt_jinbishuliang: 1000", game.Show("MainGUI(Clone)/SceneInfo"));
			game.Run("quit");
			Assert.Equal("0", game.Record()["exist_continue_chapter"]);
		}
	}

	[Fact]
	public void TheBossDeadItsPortalLeadsIntoTheNextChapterWhichTheScrollKeepsOpen()
	{
		using (Game game = new Game())
		{
			ToLayer(game, 11);
			Assert.Contains("恐怖的密室", game.Show("MainGUI(Clone)/FubenInfo/Txt_xaoiditumingcheng"));
			// a player the boss cannot kill and whose attack kills at a stroke, as the combat tests make one
			dynamic me = Static(game, "PlayerManager", "currPlayerUnit").CombatPart;
			// Chained assignment sets both bounds, so every hit deals 100000.
			me.iMinAttack = me.iMaxAttack = 100000;
			me.iMaxHp = me.iCurrHp = 10000000;
			WalkTo(game, "BossBornTrigger::", 100);
			WalkTo(game, "BossBornTrigger::", 100);
			WalkTo(game, "骷髅王_", 150);
			// the boss's slam throws the player off; in battle a tap does not walk, so the joystick brings him back
			for (int i = 0; i < 10 && Find(game, "传送门_").Count == 0; i++)
			{
				float[] boss = Find(game, "骷髅王_")[0], p = Find(game, Play.Player)[0];
				// Direction to the boss on the x–z plane, normalised by d so the joystick gets a
				// unit vector.
				float dx = boss[0] - p[0], dz = boss[1] - p[1], d = (float)Math.Sqrt(dx * dx + dz * dz);
				if (d > 2.5f)
					game.Walk(dx / d, dz / d, (int)((d - 1.5f) / 0.12f));
				game.Run("click FubenInfo/Skill_List/item(Clone)/Btn_click", "frames 15");
			}
			Assert.NotEmpty(Find(game, "传送门_"));
			NextLayer(game.Run("frames 150"));
			// chapter 102 starts at its store layer
			Assert.Contains("地宫秘市", game.Show("MainGUI(Clone)/FubenInfo/Txt_xaoiditumingcheng"));
			Assert.Equal(102, (int)Static(game, "ChapterManager", "currChapter").iChapterID);
			UseTheScroll(game).Run("click HarvestItem/Btn_fanhui", "frames 100", "quit");
			// 101 (mode 0) finished, 102 opened
			string state = game.Record()["chapter_state"];
			// The chapter key keeps the chapter id in the high 32 bits and mode 0 in the low bits,
			// so 101L << 32 = 433791696896.
			Assert.Contains((101L << 32) + ",2,", state);
			Assert.Contains((102L << 32) + ",1,", state);
		}
	}

	[Fact]
	public void ReliveIsRefusedWhenTheDiamondsFallShort()
	{
		using (Game game = new Game())
		{
			Killed(NextLayer(EnterChapter(game)));
			// the diamonds spent elsewhere but 5
			Static(game, "PlayerManager", "currRecord").ModifyDiamond(-95, "");
			game.Run("click Fuhuo_List/Btn_fuhuo", "frames 10");
			// 5 diamonds, 10 asked: the store is offered instead
			Assert.Contains("水晶不足,是否前往购买?", game.Show("QuestionGUI(Clone)"));
			game.Run("click QuestionGUI(Clone)/Btn_quxiao", "frames 5");
			Assert.Contains("Btn_fuhuo/Txt_xiaohao: 10", game.Show("ReliveGUI(Clone)"));
			// The refused relive spent nothing.
			Assert.Equal(5, (int)Static(game, "PlayerManager", "currRecord").Diamond);
		}
	}
}
