/*
 * Checks the rewarded-video offers on the bag and warehouse page unlocks and on relive, and checks
 * that a refused pre-chapter gift costs nothing later. Each flow sends Ad first and then clicks an
 * offer, and the reward comes only when Paid arrives; the tests check that reward both on screen
 * and in the saved record. Continue, NextLayer and Killed are static members brought in by using
 * static Play.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;
using static Play;

/// <summary>The rewarded video on the screens StoreTests leaves: bag page (116), warehouse page (130), relive (121).</summary>
public class VideoTests
{
	const string Ad = "message Control DeviceCallback_GP init_ad#0#";
	/// <summary>
	/// The platform's answer that a video played to the end; it is sent after the screen that asked
	/// for the video.
	/// </summary>
	const string Paid = "message Control DeviceCallback_GP playVideoAD#1#";

	[Fact]
	public void VideoUnlocksTheThirdBagAndWarehousePagesForFree()
	{
		using (Game game = new Game())
		{
			// pages 2 open (2000 and 3000 gold); page 3 costs diamonds or a video (ti_peizhi 3,1,50#1 and 3,1,60#1)
			Continue(game, "package_count\t2", "inventory_state\t2").Run(Ad, "click MainGUI(Clone)/Btn_beibao", "frames 5",
				"click PackageItem/ToggleGroup/Page3/UnLock", "frames 2");
			Assert.Contains("Btn_quxiao/Txt_cancel: 免费开启", game.Show("QuestionGUI(Clone)"));
			game.Run("click QuestionGUI(Clone)/Btn_quxiao", "frames 2", "pause");
			// Choosing the video does not unlock the page by itself; the record still holds 2
			// until Paid arrives.
			Assert.Equal("2", game.Record()["package_count"]);
			game.Run(Paid, "frames 3");
			// The expected text puts a child four spaces under its parent; \r is removed so the
			// match does not depend on line endings.
			Assert.Contains("Page3 (Toggle)\n    UnLock [inactive]", game.Tree("PackageItem/ToggleGroup").Replace("\r", ""));
			// The diamonds stay at 100 because the video took the place of the diamond price.
			Assert.Contains("Txt_zuanshishuliang: 100", game.Show("PackageItem"));
			// closing the bag starts a guide, tapped through
			game.Run("click PackageGUI(Clone)/Btn_guanbi", "frames 3", "tap 700 1200", "frames 10", "tap 700 1200", "frames 10").Walk(1, 0, 25).Run("click Btn_cangkudown", "frames 5",
				"click SteryMoudle/ToggleGroup_cangku/Page3/UnLock", "frames 2", "click QuestionGUI(Clone)/Btn_quxiao", "frames 2", Paid, "frames 3");
			Assert.Contains("Page3 (Toggle)\n    UnLock [inactive]", game.Tree("SteryMoudle/ToggleGroup_cangku").Replace("\r", ""));
			Assert.Contains("Txt_zuanshishuliang: 100", game.Show("PackageItem"));
			game.Run("pause");
			Assert.Equal("3", game.Record()["package_count"]);
			Assert.Equal("3", game.Record()["inventory_state"]);
		}
	}

	[Fact]
	public void VideoRelivesTheFirstDeathFreeAtHalfHealth()
	{
		using (Game game = new Game())
		{
			// Btn_NO declines the pre-chapter video, and 100 frames let the first layer load.
			game.NewGame().Run(Ad).Walk(0, -1, 25).Run("click Btn_digongdown", "frames 3", "click Scroll_00", "frames 3", "click AdGUI(Clone)/Btn_NO", "frames 100");
			// NextLayer then Killed are expected to leave the player dead with ReliveGUI(Clone)
			// open.
			Killed(NextLayer(game));
			Assert.Contains("Btn_mianfei_fuhuo/Txt_mianfei_fuhuo: 免费复活", game.Show("ReliveGUI(Clone)"));
			game.Run("click Fuhuo_List/Btn_mianfei_fuhuo", "frames 3");
			// Clicking the free relive only asks for the video; ReliveGUI(Clone) stays until Paid
			// arrives.
			Assert.Contains("ReliveGUI(Clone)", game.Tree("UIManager"));
			game.Run(Paid, "frames 3");
			Assert.DoesNotContain("ReliveGUI(Clone)", game.Tree("UIManager"));
			// Half of the 585 maximum, rounded down, gives 292.
			Assert.Contains(">292/585<", game.Show("MainGUI(Clone)/FubenInfo/PlayerAttrList/Txt_xueliangshuzhi"));
			game.Run("quit");
			Dictionary<string, string> record = game.Record();
			// The record holds the diamonds XORed with player_money_random; XOR-ing the two back
			// must give the untouched 100.
			Assert.Equal(100, int.Parse(record["player_curr_diamond"]) ^ int.Parse(record["player_money_random"]));
			Assert.Equal("2", record["continue_scene_state"].Split('|')[6]);
		}
	}

	[Fact]
	public void AGiftRefusedBeforeTheChapterIsNotTakenBackInTown()
	{
		using (Game game = new Game())
		{
			game.NewGame().Run(Ad).Walk(0, -1, 25).Run("click Btn_digongdown", "frames 3", "click Scroll_00", "frames 3");
			Assert.Contains("Award/Txt_number: 500", game.Show("AdGUI(Clone)"));
			game.Run("click AdGUI(Clone)/Btn_NO", "frames 100", "click MainGUI(Clone)/FubenInfo/Tg_gjl_zankai", "frames 30",
				"click Props_List/Scroll_02/Btn_click", "click Props_List/Scroll_02/Btn_click", "frames 5", "click QuestionGUI(Clone)/Btn_queren", "frames 20",
				"click HarvestItem/Btn_fanhui", "frames 100");
			// Back in town the gold is still the new-game 1000, so refusing the 500 gift cost
			// nothing on the way out.
			Assert.Contains("Txt_jinbishuliang: 1000", game.Show("MainGUI(Clone)/SceneInfo"));
		}
	}


}
