/*
 * Drives a fresh Game through boot and town: each test sends scripted commands (clicks, taps,
 * frame counts and platform messages to Control's DeviceCallback_GP), then checks the UI text, the
 * UI tree or the saved record. A continue differs from a new game only in that a record was saved
 * first, so the continue test quits before it restarts. Each Game is disposed by its using block.
 */
using Xunit;

/// <summary>Start, new game, continue, save, quit, the town HUD, toasts.</summary>
public class StartTests
{
	[Fact]
	public void StartOpensTheLoginScreenOverTheHud()
	{
		using (Game game = new Game())
		{
			string tree = game.Start().Tree("UIManager");
			Assert.Contains("LoginGUI(Clone)", tree);
			Assert.Contains("MainGUI(Clone)", tree);
			Assert.DoesNotContain("StoryGUI", tree);
		}
	}

	[Fact]
	public void NewGameTellsTheStoryThenReachesTownWithTheFirstRecord()
	{
		using (Game game = new Game())
		{
			// With no record yet, clicking the login screen starts a new game, and a new game
			// opens the story first.
			game.Start().Run("click LoginGUI(Clone)", "frames 5");
			Assert.Contains("StoryGUI(Clone)", game.Tree("UIManager"));
			// The tap at 360,640 and the 20 frames after it are expected to finish the story and
			// land in town.
			game.Run("tap 360 640", "frames 20");
			Assert.DoesNotContain("StoryGUI(Clone)", game.Tree("UIManager"));
			Assert.Contains("Txt_jinbishuliang: 1000", game.Show("MainGUI(Clone)/SceneInfo"));
			Assert.Contains("Txt_zuanshishuliang: 100", game.Show("MainGUI(Clone)/SceneInfo"));
			game.Run("quit");
			Assert.False(game.Running);
			// Quitting writes the record, and that record must hold is_exist_record.
			Assert.True(game.Record().ContainsKey("is_exist_record"));
		}
	}

	[Fact]
	public void ContinueReadsTheSavedRecordBackWithoutTheStory()
	{
		using (Game game = new Game())
		{
			game.NewGame().Run("quit");
			var saved = game.Record();
			game.Start().Run("click LoginGUI(Clone)", "frames 20");
			Assert.DoesNotContain("StoryGUI", game.Tree("UIManager"));
			Assert.Contains("Txt_jinbishuliang: 1000", game.Show("MainGUI(Clone)/SceneInfo"));
			// Pause saves again, so every key from the first save must still be in the record
			// after a continue.
			game.Run("pause");
			foreach (string key in saved.Keys) Assert.True(game.Record().ContainsKey(key), key);
		}
	}

	[Fact]
	public void ExitMessageAsksFirstAndOkQuits()
	{
		using (Game game = new Game())
		{
			// exit#1# asks before leaving, and the game keeps running until the question is
			// confirmed; exit#0# in the next test leaves without asking.
			game.NewGame().Run("message Control DeviceCallback_GP exit#1#");
			Assert.Contains("确定离开游戏?", game.Show("QuestionGUI(Clone)"));
			Assert.True(game.Running);
			game.Run("click QuestionGUI(Clone)/Btn_queren");
			Assert.False(game.Running);
		}
	}

	[Fact]
	public void ExitZeroQuitsAtOnce()
	{
		using (Game game = new Game())
		{
			game.NewGame().Run("message Control DeviceCallback_GP exit#0#");
			Assert.False(game.Running);
		}
	}

	[Fact]
	public void WalkingToTheDungeonGateShowsItsButtonWhichOpensChapterSelect()
	{
		using (Game game = new Game())
		{
			game.NewGame();
			Assert.Contains("Btn_digongdown [inactive]", game.Tree("MainGUI(Clone)/SceneInfo"));
			game.Walk(0, -1, 25);
			Assert.DoesNotContain("Btn_digongdown [inactive]", game.Tree("MainGUI(Clone)/SceneInfo"));
			game.Run("click Btn_digongdown", "frames 3");
			Assert.Contains("ArchiveGUI(Clone)", game.Tree("UIManager"));
		}
	}

	[Fact]
	public void ATipShowsItsTextThenClosesByItself()
	{
		using (Game game = new Game())
		{
			// A pay answer of -1 is a failed purchase; its tip must be gone from the whole tree
			// after 90 frames with no input.
			game.NewGame().Run("message Control DeviceCallback_GP pay#-1#diamond_60");
			Assert.Contains("购买失败！", game.Show("TipsInfoGUI(Clone)"));
			game.Run("frames 90");
			Assert.DoesNotContain("TipsInfoGUI", game.Tree());
		}
	}
}
