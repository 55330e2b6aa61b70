/*
 * Plays the game through `Game` and checks what it prints and saves: the chapter select screen,
 * entering chapter 101 and its first layer, walking, the minimap, and the chapter's number
 * helpers. The static helpers build on one another. `OpenChapterSelect` starts or resumes a game
 * and opens the gate. `EnterFirstChapter` then picks the first chapter, and `GoToFirstLayer`
 * expects to start in the store layer that this leaves. The tests check the text that `show` and
 * `tree` print and the saved record file, and the last two call the distribution methods directly.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Play;

/// <summary>Chapter select, entering a chapter (its layers and units), moving in it.</summary>
public class ChapterTests
{
	const string Player = "勇者_900000";

	// 新游戏, 走到地宫门口打开篇章选择
	static Game OpenChapterSelect(Game game, bool newGame = true)
	{
		// With newGame false, the game restarts on the same SaveDir, so it loads any record a test
		// has edited and only has to pass the login screen.
		if (newGame) game.NewGame();
		else game.Start().Run("click LoginGUI(Clone)", "frames 20");
		// Holds the joystick down for 25 frames to reach the gate, then clicks it to open the
		// chapter list.
		return game.Walk(0, -1, 25).Run("click Btn_digongdown", "frames 3");
	}

	// 从篇章选择进入 101 普通, 落在秘市层
	static Game EnterFirstChapter(Game game)
	{
		return OpenChapterSelect(game).Run("click ArchiveGUI(Clone)/ChapterList/Scroll_00", "frames 30");
	}

	// 秘市层走到传送门, 确认进入第 1 层, 点过第 1 层的两页引导
	static Game GoToFirstLayer(Game game)
	{
		return game.Run("tap 360 1000", "frames 120", "tap 360 740", "frames 90", "click QuestionGUI(Clone)/Btn_queren", "frames 60",
			"tap 700 1200", "frames 10", "tap 700 1200", "frames 10");
	}

	static float[] Position(Game game, string name)
	{
		// `tree` prints a node's place as "at (x, y, z)", and each group captures one signed
		// decimal. InvariantCulture keeps "7.00" parsing the same whatever the machine's locale
		// is.
		Match m = Regex.Match(game.Tree(name), @"at \(([-\d.]+), ([-\d.]+), ([-\d.]+)\)");
		// The node name is the failure message, so a missing node is named in the report.
		Assert.True(m.Success, name);
		return new[] { 1, 2, 3 }.Select(i => float.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray();
	}

	[Fact]
	public void ChapterSelectShowsOpenAndLockedChaptersAndAClickEntersTheStoreLayer()
	{
		using (Game game = new Game())
		{
			OpenChapterSelect(game);
			string list = game.Show("ArchiveGUI(Clone)/ChapterList");
			Assert.Contains("Scroll_00/Txt_name: 地宫1层", list);
			Assert.Contains("Scroll_01/Txt_name: ......", list);
			string tree = game.Tree("ArchiveGUI(Clone)/ChapterList");
			Assert.Contains("Btn_lock [inactive]", tree);
			Assert.Contains("到达地宫31层开启", game.Show("ArchiveGUI(Clone)/Btn_tongguanjiangli"));
			// Scroll_01 is locked, so clicking it must leave the archive panel open, as the next
			// line checks.
			game.Run("click ArchiveGUI(Clone)/ChapterList/Scroll_01", "frames 30");
			Assert.Contains("ArchiveGUI(Clone)", game.Tree("UIManager"));
			game.Run("click ArchiveGUI(Clone)/ChapterList/Scroll_00", "frames 30");
			string hud = game.Show("MainGUI(Clone)/FubenInfo");
			Assert.Contains("Txt_xaoiditumingcheng: 地宫秘市", hud);
			Assert.Contains("Txt_xueliangshuzhi: <color=white>585/585</color>", hud);
			string scene = game.Tree();
			Assert.Contains("mokuai_mishi_shangdian(Clone)", scene);
			Assert.Contains("OpenUITrigger::npc_shenmi_shangren", scene);
			Assert.Contains("传送门_", scene);
		}
	}

	[Fact]
	public void FinishedChapterAwardIsClaimedOnce()
	{
		using (Game game = new Game())
		{
			// The game quits before the record file is edited, and OpenChapterSelect(game, false)
			// then starts it again on the edited file.
			game.NewGame().Run("quit");
			// 101、102、103 普通已通关, 噩梦 101 已开启
			string file = Path.Combine(game.SaveDir, "playerprefs.txt");
			// Any chapter_state line is dropped first so that the appended one is the only one.
			string[] lines = File.ReadAllLines(file).Where(l => !l.StartsWith("chapter_state\t")).ToArray();
			// Each key puts the chapter id in the high 32 bits and a low part after it. For
			// example, 101L << 32 is 433791696896, and adding 1 gives 433791696897, the nightmare
			// 101 entry.
			File.WriteAllLines(file, lines.Append("chapter_state\t" + (101L << 32) + ",2,0|" + (102L << 32) + ",2,0|" + (103L << 32) + ",2,0|" + ((101L << 32) + 1) + ",1,0"));
			OpenChapterSelect(game, false);
			Assert.Contains("Txt_name: 地宫21层", game.Show("ArchiveGUI(Clone)/ChapterList"));
			Assert.DoesNotContain("开启", game.Show("ArchiveGUI(Clone)/Btn_tongguanjiangli"));
			game.Run("click ArchiveGUI(Clone)/Btn_tongguanjiangli", "frames 3");
			string gain = game.Show("GainPropsGUI(Clone)");
			Assert.Contains("Txt_number: 5000", gain);
			Assert.Contains("Txt_number: 50", gain);
			Assert.Contains("Btn_tongguanjiangli [inactive]", game.Tree("ArchiveGUI(Clone)"));
			Assert.Contains("Txt_zuanshishuliang: 150", game.Show("MainGUI(Clone)/SceneInfo"));
			game.Run("quit");
			// A fresh start reads the saved record, so both the diamonds and the claimed award
			// must survive the restart.
			game.Start().Run("click LoginGUI(Clone)", "frames 20");
			Assert.Contains("Txt_zuanshishuliang: 150", game.Show("MainGUI(Clone)/SceneInfo"));
			game.Walk(0, -1, 25).Run("click Btn_digongdown", "frames 3");
			Assert.Contains("Btn_tongguanjiangli [inactive]", game.Tree("ArchiveGUI(Clone)"));
		}
	}

	[Fact]
	public void AnAwardChapterOfTheRecordThatTheTablesNoLongerHoldStillLetsAChapterBeEntered()
	{
		using (Game game = new Game())
		{
			// The award record names chapter 999999, which the tables do not hold, and the chapter
			// must still open to the store layer.
			Continue(game, "chapter_award_state\t0,999999").Walk(0, -1, 25).Run("click Btn_digongdown", "frames 3", "click ArchiveGUI(Clone)/ChapterList/Scroll_00", "frames 30");
			Assert.Contains("Txt_xaoiditumingcheng: 地宫秘市", game.Show("MainGUI(Clone)/FubenInfo"));
		}
	}

	[Fact]
	public void FirstLayerHoldsItsMonstersChestsAndPortals()
	{
		using (Game game = new Game())
		{
			GoToFirstLayer(EnterFirstChapter(game));
			Assert.Contains("Txt_xaoiditumingcheng: 地宫1层", game.Show("MainGUI(Clone)/FubenInfo"));
			string scene = game.Tree();
			Assert.Contains("mokuai_dating(Clone)", scene);
			Assert.Contains("地宫蝙蝠_", scene);
			Assert.Contains("骷髅兵_", scene);
			Assert.Contains("box::", scene);
			Assert.Contains("ColliectionTrigger::taoguan_", scene);
			Assert.Contains("传送门_", scene);
		}
	}

	[Fact]
	public void JoystickMovesThePlayer()
	{
		using (Game game = new Game())
		{
			EnterFirstChapter(game);
			float[] from = Position(game, Player);
			game.Walk(0, 1, 15);
			float[] to = Position(game, Player);
			// Index 2 is z: a 15-frame push at (0, 1) must gain more than one unit of z while x
			// stays the same to one decimal place.
			Assert.True(to[2] > from[2] + 1, string.Join(",", to));
			Assert.Equal(from[0], to[0], 1);
		}
	}

	[Fact]
	public void TapOnTheGroundWalksThereAroundTheNpc()
	{
		using (Game game = new Game())
		{
			EnterFirstChapter(game);
			// 秘市: 出生点 (11,1), 商人挡在 (11,11), 点 (11,15) 绕过商人走到
			game.Run("tap 360 1000", "frames 20");
			float[] mid = Position(game, Player);
			// After only 20 frames x has left 11, which shows the path turns aside around the
			// merchant instead of going straight.
			Assert.NotEqual(11f, mid[0], 1);
			game.Run("frames 100");
			float[] to = Position(game, Player);
			Assert.Equal(11f, to[0], 1);
			Assert.Equal(15f, to[2], 1);
		}
	}

	[Fact]
	public void MinimapOpensAsThePlayerWalks()
	{
		using (Game game = new Game())
		{
			GoToFirstLayer(EnterFirstChapter(game)).Run("pause");
			// Counts the '1' characters in the saved map state, and the count must rise once the
			// player has walked toward the tapped point.
			int before = game.Record()["continue_scene_map_state"].Count(c => c == '1');
			game.Run("tap 150 950", "frames 2", "tap 150 950", "frames 120", "pause");
			int after = game.Record()["continue_scene_map_state"].Count(c => c == '1');
			Assert.True(after > before, before + " -> " + after);
		}
	}

	[Fact]
	public void LayerDistributionKeepsEachLayerInItsRangeAndTheTotal()
	{
		DistriRange range = new DistriRange { iMin = 3, iMax = 4 };
		// The range bounds of 30 (10 × 3) and 40 (10 × 4) make every total in the loop reachable,
		// so the sum must match exactly.
		for (int total = 30; total <= 40; total++)
		{
			int[] layers = Distriution.DistriutionFixValueToArray(total, 10, range);
			Assert.Equal(10, layers.Length);
			Assert.All(layers, n => Assert.InRange(n, 3, 4));
			Assert.Equal(total, layers.Sum());
		}
		// 总数超出各层上限之和时, 各层取满
		Assert.All(Distriution.DistriutionFixValueToArray(50, 10, range), n => Assert.Equal(4, n));
	}

	[Fact]
	public void ItemDistributionGivesEachItemItsRangeAndRandomListDrawsWithoutReplacement()
	{
		DistriRange[] items = { new DistriRange { iId = 1010, iMin = 3, iMax = 6 }, new DistriRange { iId = 1012, iMin = 2, iMax = 4 } };
		// Eight is split so that 1010 gets 3 to 6 and 1012 gets 2 to 4, for example 5 + 3.
		int[] counts = Distriution.DistriutionFixValueToArray(8, items);
		Assert.InRange(counts[0], 3, 6);
		Assert.InRange(counts[1], 2, 4);
		Assert.Equal(8, counts.Sum());
		System.Collections.Generic.List<int> pool = new System.Collections.Generic.List<int>();
		// Fills the pool with each id repeated by its count, so it holds 8 entries.
		Chapter.InitPropList(counts, items, ref pool);
		Assert.Equal(counts[0], pool.Count(id => id == 1010));
		// Drawing 3 leaves 5 in the pool, so each drawn entry is removed from it.
		System.Collections.Generic.List<int> drawn = Chapter.RandomList(3, ref pool);
		Assert.Equal(3, drawn.Count);
		Assert.Equal(5, pool.Count);
		// A second draw still yields only ids of the two items.
		Assert.Empty(Chapter.RandomList(2, ref pool).Except(new[] { 1010, 1012 }));
	}
}
