/*
 * Drives whole game runs through the Game harness's text commands (click, tap, type, frames,
 * quit), then checks the UI tree, the shown text and the saved record, covering the guides, the
 * rate prompt and the assist tools. WithAssist has to run before the Start or NewGame it prepares.
 * It builds a resources folder with an edited config.txt and leaves the folder's path in a
 * thread-static field. The static constructor's assembly-load hook copies that path into
 * UnityEngine.Resources.root when the game loads that assembly, then clears it. SetRecord edits
 * playerprefs.txt between runs, so the change is what the next Start reads.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>The tutorial (ti_yindao), the rate prompt, the assist tools.</summary>
public class GuideTests
{
	[Fact]
	public void NewGameGuidesTheFirstMoveThenTheTownAndMainButtonsWaitMeanwhile()
	{
		using (Game game = new Game())
		{
			// After login, a tap at the screen centre leaves the move tutorial up, and while it
			// stays up the bag button is refused.
			game.Start().Run("click LoginGUI(Clone)", "frames 20", "tap 360 640", "frames 20");
			Assert.Contains("TouchMoveGUI(Clone)", game.Tree("UIManager"));
			game.Run("click Btn_beibao", "frames 5");
			Assert.DoesNotContain("PackageGUI(Clone)", game.Tree("UIManager"));
			// The tap at 700,1200 ends the move tutorial. The welcome guide then takes its place,
			// and a second tap at the same point closes it.
			game.Run("tap 700 1200", "frames 10");
			Assert.DoesNotContain("TouchMoveGUI(Clone)", game.Tree("UIManager"));
			Assert.Contains("欢迎来到地宫之城", game.Show("GuideGUI(Clone)"));
			game.Run("tap 700 1200", "frames 10");
			Assert.DoesNotContain("GuideGUI(Clone)", game.Tree("UIManager"));
			game.Run("quit");
			// guide_state keeps the finished guides joined by '|'. After the two guides above it
			// holds 1,1 and 2,1.
			Assert.Equal("1,1|2,1", game.Record()["guide_state"]);
		}
	}

	[Fact]
	public void OpeningAndClosingTheBagGuideOverItAndProgressIsKeptAcrossDays()
	{
		using (Game game = new Game())
		{
			// Opening the bag brings up its guide over it: two pages, each closed by a tap, with
			// the bag still open behind them.
			game.NewGame().Run("click Btn_beibao", "frames 5");
			Assert.Contains("这里是背包", game.Show("GuideGUI(Clone)"));
			game.Run("tap 360 640", "frames 2");
			Assert.Contains("拖动装备到角色身上即可穿戴", game.Show("GuideGUI(Clone)"));
			game.Run("tap 360 640", "frames 2");
			Assert.Contains("PackageGUI(Clone)", game.Tree("UIManager"));
			Assert.DoesNotContain("GuideGUI(Clone)", game.Tree("UIManager"));
			// Closing the bag starts one more guide, so guide_state has four entries by the quit.
			game.Run("click PackageGUI(Clone)/Btn_guanbi", "frames 5");
			Assert.Contains("强化和改造装备可以让你更强大", game.Show("GuideGUI(Clone)"));
			game.Run("tap 360 640", "frames 3", "quit");
			Assert.Equal("1,1|2,1|4,1|6,1", game.Record()["guide_state"]);

			// the next start, on another day: guides that are not daily stay done
			SetRecord(game, "last_exit_time", DateTime.Now.AddDays(-1).ToString());
			// With every guide of the record done, neither a guide nor the move tutorial comes
			// back, and the first click opens the bag.
			game.Start().Run("click LoginGUI(Clone)", "frames 20", "click Btn_beibao", "frames 5");
			Assert.DoesNotContain("GuideGUI", game.Tree("UIManager"));
			Assert.DoesNotContain("TouchMoveGUI", game.Tree("UIManager"));
			Assert.Contains("PackageGUI(Clone)", game.Tree("UIManager"));
		}
	}

	[Fact]
	public void LevelUpGuidePointsAtTheStoreAndTheTouchGoesThroughToIt()
	{
		using (Game game = new Game())
		{
			// The assist input takes id,amount pairs. 3,200 through Btn_GetProps is enough here to
			// reach level 2, which starts the store guide.
			WithAssist(game).NewGame().Run("type MainGUI(Clone)/InputField 3,200", "click Btn_GetProps", "frames 10");
			Assert.Contains("点击这里打开商城", game.Show("GuideGUI(Clone)"));
			// While the guide is up, a direct click on the store button opens nothing. Only the
			// guide's pointer button lets the touch through to the store.
			game.Run("click Btn_zuanshijiahao", "frames 5");
			Assert.DoesNotContain("StoreGUI(Clone)", game.Tree("UIManager"));
			game.Run("tap -300 560", "click GuideGUI(Clone)/Btn_zhiyinshouzhi", "frames 5");
			string tree = game.Tree("UIManager");
			Assert.DoesNotContain("GuideGUI(Clone)", tree);
			Assert.Contains("StoreGUI(Clone)", tree);
		}
	}

	[Fact]
	public void EnteringTheGuideLayerOfTheFirstChapterShowsItsGuide()
	{
		using (Game game = new Game())
		{
			// The first layer of the first chapter shows no guide. The attack guide appears only
			// once Btn_GoToNext has moved the player on a layer.
			WithAssist(game).NewGame().Walk(0, -1, 25).Run("click Btn_digongdown", "frames 5", "click Scroll_00", "frames 60");
			Assert.DoesNotContain("GuideGUI", game.Tree("UIManager"));
			game.Run("click Btn_GoToNext", "frames 60");
			Assert.Contains("点击攻击按钮攻击怪物", game.Show("GuideGUI(Clone)"));
			game.Run("tap 360 640", "frames 3", "tap 360 640", "frames 3");
			Assert.DoesNotContain("GuideGUI", game.Tree("UIManager"));
			Assert.Contains("地宫1层", game.Show("FubenInfo"));
		}
	}

	[Fact]
	public void AGuideStartsOnlyAloneAndWithItsConditionsMet()
	{
		using (Game game = new Game())
		{
			// level 2 reached while the first guide runs: the level-up guide does not start over it
			WithAssist(game).Start().Run("click LoginGUI(Clone)", "frames 20", "tap 360 640", "frames 20");
			// Level 2 is reached while the move tutorial is still up.
			game.Run("type MainGUI(Clone)/InputField 3,200", "click Btn_GetProps", "frames 10");
			Assert.DoesNotContain("GuideGUI", game.Tree("UIManager"));
			Assert.Contains("TouchMoveGUI(Clone)", game.Tree("UIManager"));
			game.Run("quit");
			// The move tutorial was never ended, so no guide counts as finished and guide_state is
			// saved empty.
			Assert.Equal("", game.Record()["guide_state"]);
			// the next start enters town at level 2: the first guide asks for level 1, so none shows
			game.Start().Run("click LoginGUI(Clone)", "frames 20");
			// The level-2 record fails the first guide's level-1 condition, so the next login
			// shows neither that guide nor the move tutorial.
			Assert.DoesNotContain("TouchMoveGUI", game.Tree("UIManager"));
			Assert.DoesNotContain("GuideGUI", game.Tree("UIManager"));
		}
	}

	[Fact]
	public void RatePromptAsksOnceAtTheSecondSavedReturnAndRatingIsKept()
	{
		using (Game game = new Game())
		{
			game.NewGame().Run("quit");
			// A new game saves had_rate as 0.
			Assert.Equal("0", game.Record()["had_rate"]);
			// Setting save_data_time to 2 makes the next login the one that brings up the rate
			// prompt.
			SetRecord(game, "save_data_time", "2");
			game.Start().Run("click LoginGUI(Clone)", "frames 20");
			Assert.Contains("请您给予五星好评", game.Show("RateGUI(Clone)"));
			// Btn_qupingjia stores had_rate as 1, and with that stored the following login shows
			// no prompt.
			game.Run("click RateGUI(Clone)/Btn_qupingjia", "frames 3", "quit");
			Assert.Equal("1", game.Record()["had_rate"]);
			game.Start().Run("click LoginGUI(Clone)", "frames 20");
			Assert.DoesNotContain("RateGUI", game.Tree("UIManager"));
		}
	}

	[Fact]
	public void AssistToolsAreAbsentWithTheShippedConfig()
	{
		using (Game game = new Game())
		{
			// Without WithAssist the shipped config keeps enable_assit at 0. Each of the four
			// assist controls is then in the tree but marked inactive.
			string tree = game.NewGame().Tree("MainGUI(Clone)");
			foreach (string name in new[] { "Btn_GetProps", "Btn_GoToNext", "Btn_OpenUI", "InputField" })
				Assert.Contains(name + " [inactive]", tree);
		}
	}

	[Fact]
	public void AssistToolsGivePropsAndOpenAScreen()
	{
		using (Game game = new Game())
		{
			// 2,500|1,20 adds 500 gold and 20 diamonds, so a new game's 1000 gold and 100 diamonds
			// become 1500 and 120.
			WithAssist(game).NewGame().Run("type MainGUI(Clone)/InputField 2,500|1,20", "click Btn_GetProps", "frames 5");
			Assert.Contains("Txt_jinbishuliang: 1500", game.Show("MainGUI(Clone)/SceneInfo"));
			Assert.Contains("Txt_zuanshishuliang: 120", game.Show("MainGUI(Clone)/SceneInfo"));
			// A single number in the input names the screen that Btn_OpenUI opens; 120 brings up
			// StrengthenGUI.
			game.Run("type MainGUI(Clone)/InputField 120", "click Btn_OpenUI", "frames 5");
			Assert.Contains("StrengthenGUI(Clone)", game.Tree("UIManager"));
		}
	}

	/// <summary>
	/// Starts the game (its next start) with config.txt's enable_assit at 1: the game's resources seen through a folder of
	/// links whose config.txt is the shipped one with that value changed (the shipped file stays at 0).
	/// </summary>
	static Game WithAssist(Game game)
	{
		string shipped = Path.Combine(AppContext.BaseDirectory, "Resources");
		// The folder sits inside this game's SaveDir, so each Game gets its own copy.
		string dir = Path.Combine(game.SaveDir, "resources");
		Directory.CreateDirectory(dir);
		// Every shipped entry except config.txt is linked rather than copied, so only config.txt
		// differs from the shipped folder.
		foreach (string entry in Directory.GetFileSystemEntries(shipped))
			if (Path.GetFileName(entry) != "config.txt")
				File.CreateSymbolicLink(Path.Combine(dir, Path.GetFileName(entry)), entry);
		string config = File.ReadAllText(Path.Combine(shipped, "config.txt"));
		// The replace needs the exact text "enable_assit": "0". If the shipped file is spaced
		// differently, the copy keeps 0.
		File.WriteAllText(Path.Combine(dir, "config.txt"), config.Replace("\"enable_assit\": \"0\"", "\"enable_assit\": \"1\""));
		// The folder only takes effect when the hook sees UnityEngine load, which is why this has
		// to come before the game's next Start or NewGame.
		resourcesRoot = dir;
		return game;
	}

	/// <summary>
	/// ThreadStatic keeps the pending path per thread, so tests running on other threads don't pick
	/// up each other's folder.
	/// </summary>
	[ThreadStatic] static string resourcesRoot;

	static GuideTests()
	{
		AppDomain.CurrentDomain.AssemblyLoad += (sender, e) =>
		{
			// The handler returns when no WithAssist is pending or when another assembly loads.
			// The static constructor attaches it once for the whole domain.
			if (resourcesRoot == null || e.LoadedAssembly.GetName().Name != "UnityEngine") return;
			// The static root field of the loaded Resources type is set by reflection. Clearing
			// the path afterwards means a later load on this thread gets the shipped resources.
			e.LoadedAssembly.GetType("UnityEngine.Resources").GetField("root").SetValue(null, resourcesRoot);
			resourcesRoot = null;
		};
	}

	/// <summary>Sets one key of the saved record, as the game would find it at its next start.</summary>
	static void SetRecord(Game game, string key, string value)
	{
		// playerprefs.txt holds one key, a tab and the value per line.
		string file = Path.Combine(game.SaveDir, "playerprefs.txt");
		// Matching on the key plus the tab drops only that key's line, not keys that merely start
		// with it.
		string[] lines = File.ReadAllLines(file).Where(l => !l.StartsWith(key + "\t")).ToArray();
		// The new line goes at the end, so a key that was absent before gets added too.
		File.WriteAllLines(file, lines.Concat(new[] { key + "\t" + value }));
	}
}
