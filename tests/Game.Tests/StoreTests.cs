/*
 * Covers the paid and free economy: the diamond store with its first-charge gifts, the equipment
 * and mystery stores, exchange codes, missions, achievements and rewarded video. A purchase takes
 * effect only when a pay# message with a result code and a product id arrives on the platform
 * callback, so the tests send that message themselves. The static helpers script the shared moves:
 * open either store, close a store by tapping outside it, drag the first ware into the bag, and
 * save and read the record. Save is used wherever a value is checked in the record rather than on
 * screen. The exchange-code test runs a local AwardServer and polls the UI in real time for its
 * answer.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

/// <summary>Diamond store and first charge, equipment store, exchange code, missions, achievements, rewarded video.</summary>
public class StoreTests
{
	/// <summary>
	/// Path of the town HUD, whose Show text holds the Txt_jinbishuliang and Txt_zuanshishuliang
	/// lines checked throughout.
	/// </summary>
	const string Hud = "MainGUI(Clone)/SceneInfo";

	static Game OpenDiamondStore(Game game)
	{
		// Clicks the HUD's Btn_zuanshijiahao, then lets 5 frames pass so StoreGUI(Clone) exists
		// before the next command.
		return game.Run("click " + Hud + "/Btn_zuanshijiahao", "frames 5");
	}

	// a tap outside the store's frame closes it
	static Game CloseStore(Game game)
	{
		return game.Run("tap 700 1200", "frames 3");
	}

	static Game OpenEquipmentStore(Game game)
	{
		// Walk(0, 1, 25) is expected to bring the player to img_shangpu from the town starting
		// spot; its Btn_xiulian then opens EquipStoreGUI(Clone).
		return game.Walk(0, 1, 25).Run("click img_shangpu/Btn_xiulian", "frames 3");
	}

	static Game BuyFirstWare(Game game)
	{
		// Drags the ware in list row Scroll_00 onto the bag's item slot; the drag is the purchase,
		// with no confirmation, and EquipmentStoreRefusesABuyWithoutTheMoney expects it to do
		// nothing when the money is short.
		return game.Run("drag EquipStoreGUI(Clone)/SteryMoudle/StorePropList/Scroll_00 EquipStoreGUI(Clone)/PackageItem/Props/Item(Clone)", "frames 3");
	}

	[Fact]
	public void DiamondStoreBuyStaysUnpaidUntilThePlatformPays()
	{
		using (Game game = new Game())
		{
			OpenDiamondStore(game.NewGame());
			Assert.Contains("Scroll_00/Btn_goumai: 0.99", game.Show("StoreGUI(Clone)/Props_List"));
			// Clicking the 0.99 buy button alone must credit nothing; the HUD still shows 100
			// after the store closes.
			game.Run("click StoreGUI(Clone)/Props_List/Scroll_00/Btn_goumai", "frames 5");
			CloseStore(game);
			Assert.Contains("Txt_zuanshishuliang: 100", game.Show(Hud));
			// pay#0#diamond_60 is the platform's success answer for that product, and only this
			// answer credits the diamonds.
			OpenDiamondStore(game).Run("message Control DeviceCallback_GP pay#0#diamond_60", "frames 3");
			Assert.Contains("购买成功！", game.Show("TipsInfoGUI(Clone)"));
			CloseStore(game);
			// 60 bought, 60 first-charge diamonds, 100 for the first-recharge achievement (auto award)
			Assert.Contains("Txt_zuanshishuliang: 320", game.Show(Hud));
			Assert.Equal("1,1", game.Record()["store_state"]);
		}
	}

	[Theory]
	[InlineData(-1, "购买失败！")]
	[InlineData(-2, "购买取消了！")]
	[InlineData(-3, "其它错误！请稍后重试!")]
	public void FailedPaymentsShowTheirTipAndGiveNothing(int result, string tip)
	{
		using (Game game = new Game())
		{
			// result is one of the platform's failure codes; each code shows its own tip and
			// leaves the diamonds at the new-game 100.
			OpenDiamondStore(game.NewGame()).Run("message Control DeviceCallback_GP pay#" + result + "#diamond_60", "frames 3");
			Assert.Contains(tip, game.Show("TipsInfoGUI(Clone)"));
			CloseStore(game);
			Assert.Contains("Txt_zuanshishuliang: 100", game.Show(Hud));
		}
	}

	[Fact]
	public void FirstChargeGiftIsClaimedOnceThenTheDailyGiftOnTheNextPay()
	{
		using (Game game = new Game())
		{
			// Btn_get_award is clicked twice on purpose: the first click claims the first-charge
			// gift, and the second must add nothing.
			OpenDiamondStore(game.NewGame()).Run("message Control DeviceCallback_GP pay#0#diamond_60", "frames 3",
				"click StoreGUI(Clone)/Btn_get_award", "frames 3", "click StoreGUI(Clone)/Btn_get_award", "frames 3");
			CloseStore(game);
			// Gold goes from 1000 to 3000, so the gift is 2000 and the second click gave no more.
			Assert.Contains("Txt_jinbishuliang: 3000", game.Show(Hud));
			Assert.Equal("1|1|0", Save(game)["first_charge_state"]);
			// second pay: goods and the daily first-charge diamonds (60 + 6), then its gold is claimed once
			OpenDiamondStore(game).Run("message Control DeviceCallback_GP pay#0#diamond_60", "frames 3",
				"click StoreGUI(Clone)/Btn_get_award", "frames 3", "click StoreGUI(Clone)/Btn_get_award", "frames 3");
			CloseStore(game);
			// The second pay's gift claim adds 500 gold: 3000 + 500 = 3500.
			Assert.Contains("Txt_jinbishuliang: 3500", game.Show(Hud));
			// 386 = 320 after the first pay + 60 bought + 6 daily first-charge diamonds.
			Assert.Contains("Txt_zuanshishuliang: 386", game.Show(Hud));
			// a third pay brings the goods only
			OpenDiamondStore(game).Run("message Control DeviceCallback_GP pay#0#diamond_60", "frames 3");
			CloseStore(game);
			// 446 = 386 + 60, so the third pay brings no bonus.
			Assert.Contains("Txt_zuanshishuliang: 446", game.Show(Hud));
			Assert.Equal("1|1|0", Save(game)["daily_first_charge_state"]);
		}
	}

	[Fact]
	public void EquipmentStoreSellsByDragAndRefreshesFreeOnTheTimerElseForDiamonds()
	{
		using (Game game = new Game())
		{
			OpenEquipmentStore(game.NewGame());
			// On a new game the first refresh is free (免费), and Scroll_00 costs 400.
			Assert.Contains("Txt_shuaxinjiage: 免费", game.Show("EquipStoreGUI(Clone)/SteryMoudle"));
			Assert.Contains("Scroll_00/Txt_jiage: 400", game.Show("EquipStoreGUI(Clone)/SteryMoudle"));
			BuyFirstWare(game);
			// 1000 - 400 = 600 are left after the drag-buy.
			Assert.Contains("Txt_jinbishuliang: 600", game.Show("EquipStoreGUI(Clone)/PackageItem"));
			// The bought ware shows up in props_state as an entry that starts with 1100.
			Assert.Contains("1100,", Save(game)["props_state"]);
			// free refresh starts the timer; the next costs diamonds after a question
			game.Run("click SteryMoudle/Btn_shuaxin", "frames 3");
			string store = game.Show("EquipStoreGUI(Clone)/SteryMoudle");
			Assert.Contains("Txt_shuaxinjiage: 10", store);
			// The countdown has started and reads just under ten minutes, and Txt_shuaxinjiage now
			// shows the diamond price 10.
			Assert.Contains("Txt_shuaxindaojishi: 00:09:59", store);
			game.Run("click SteryMoudle/Btn_shuaxin", "frames 3");
			Assert.Contains("确定现在刷新商品列表?本次刷新花费", game.Show("QuestionGUI(Clone)"));
			game.Run("click QuestionGUI(Clone)/Btn_queren", "frames 3");
			// 100 - 10 = 90 after the paid refresh.
			Assert.Contains("Txt_zuanshishuliang: 90", game.Show("EquipStoreGUI(Clone)/PackageItem"));
			string wares = Save(game)["equipstore_wares"];
			// The paid refresh leaves the timer running, so the saved refresh_equip_time must
			// still be above 590, close to the 00:09:59 shown; InvariantCulture makes the parse
			// read a decimal point the same under any locale.
			Assert.True(float.Parse(game.Record()["refresh_equip_time"], System.Globalization.CultureInfo.InvariantCulture) > 590);
			// wares and timer read back at the next start
			game.Start().Run("click LoginGUI(Clone)", "frames 20");
			OpenEquipmentStore(game);
			Assert.Contains("Txt_shuaxinjiage: 10", game.Show("EquipStoreGUI(Clone)/SteryMoudle"));
			// The wares must equal those saved before the restart, and the refresh still costs 10
			// because the timer came back with the record.
			Assert.Equal(wares, Save(game)["equipstore_wares"]);
		}
	}

	[Fact]
	public void EquipmentStoreRefusesABuyWithoutTheMoney()
	{
		using (Game game = new Game())
		{
			OpenEquipmentStore(game.NewGame());
			BuyFirstWare(game);
			BuyFirstWare(game);
			// 1000 gold: 400 then 600 bought, the next (700) is refused
			Assert.Contains("Txt_jinbishuliang: 0", game.Show("EquipStoreGUI(Clone)/PackageItem"));
			string before = game.Show("EquipStoreGUI(Clone)/SteryMoudle");
			BuyFirstWare(game);
			// A refused buy must leave the store exactly as it was; comparing the whole Show text
			// catches any change in stock or price.
			Assert.Equal(before, game.Show("EquipStoreGUI(Clone)/SteryMoudle"));
			Assert.Contains("Txt_jinbishuliang: 0", game.Show("EquipStoreGUI(Clone)/PackageItem"));
		}
	}

	[Fact]
	public void MysteryStoreAtTheChaptersStoreLayerSellsByDrag()
	{
		using (Game game = new Game())
		{
			// chapter 101 begins at its store layer; a tap on the merchant walks there and opens the store
			game.NewGame().Walk(0, -1, 25).Run("click Btn_digongdown", "frames 3", "click ArchiveGUI(Clone)/ChapterList/Scroll_00", "frames 60");
			Assert.Contains("Txt_xaoiditumingcheng: 地宫秘市", game.Show("MainGUI(Clone)/FubenInfo"));
			// The 120 frames give the walk to the merchant time to finish before the store is
			// read.
			game.Run("tap 360 950", "frames 120");
			Assert.Contains("Scroll_00/Txt_number: 5", game.Show("MysteryStoreGUI(Clone)/SteryMoudle"));
			game.Run("drag MysteryStoreGUI(Clone)/SteryMoudle/StorePropList/Scroll_00 MysteryStoreGUI(Clone)/PackageItem/Props/Item(Clone)", "frames 3");
			// Each drag-buy takes one from the row's Txt_number (5 to 4) and takes the price from
			// the gold: 1000 - 30 = 970.
			Assert.Contains("Scroll_00/Txt_number: 4", game.Show("MysteryStoreGUI(Clone)/SteryMoudle"));
			Assert.Contains("Txt_jinbishuliang: 970", game.Show("MysteryStoreGUI(Clone)/PackageItem"));
		}
	}

	[Fact]
	public void ExchangeCodeGivesItsItemsOnceAndShowsTheServersErrors()
	{
		// AwardServer answers exchange codes from codes.txt beside the test binaries on port 8765;
		// the finally block stops it even when an assertion fails.
		AwardServer server = new AwardServer(Path.Combine(AppContext.BaseDirectory, "codes.txt"), 8765);
		server.Start();
		try
		{
			using (Game game = new Game())
			{
				OpenDiamondStore(game.NewGame()).Run("click StoreGUI(Clone)/Btn_exchange", "frames 3");
				// Clicking exchange with an empty field only shows the 请输入兑换码!! tip.
				game.Run("click ExchangeGUI(Clone)/Btn_duihuan", "frames 2");
				Assert.Contains("请输入兑换码!!", game.Show("TipsInfoGUI(Clone)"));
				// A valid code opens GainPropsGUI(Clone) and puts 1030,2 into props_state; the
				// same code sent again gets the used-code error.
				Assert.Contains("GainPropsGUI(Clone)", Exchange(game, "GIFT2026", "GainPropsGUI(Clone)"));
				Assert.Contains("1030,2", Save(game)["props_state"]);
				Assert.Contains("该兑换码未激活或已被使用", Exchange(game, "GIFT2026", "该兑换码"));
				Assert.Contains("无效兑换码", Exchange(game, "NOSUCHCODE", "无效兑换码"));
			}
		}
		finally
		{
			server.Stop();
		}
	}

	// types the code, asks the server and plays frames until the answer (waited for in real time) shows `until`
	static string Exchange(Game game, string code, string until)
	{
		// Types the code into the input field and sends it; the server answers asynchronously, so
		// the game must keep playing frames for the answer to show.
		game.Run("type ExchangeGUI(Clone)/InputField_shurukuang " + code, "click ExchangeGUI(Clone)/Btn_duihuan");
		string ui = string.Empty;
		// Runs at most 100 rounds of a 20 ms sleep plus one frame, about two seconds of wall time,
		// and stops as soon as until appears in the UIManager text or tree.
		for (int i = 0; i < 100 && !ui.Contains(until); i++)
		{
			Thread.Sleep(20);
			game.Run("frames 1");
			ui = game.Show("UIManager") + game.Tree("UIManager");
		}
		// Returns the last UI text even if until never appeared, so the caller's Assert.Contains
		// fails and shows that text.
		return ui;
	}

	[Fact]
	public void MissionProgressShowsItsBannerAndIsClaimedInRewardGui()
	{
		using (Game game = new Game())
		{
			// first charge then the daily gift of diamond_320 bring 3 MP potions: the get-items mission
			OpenDiamondStore(game.NewGame()).Run("message Control DeviceCallback_GP pay#0#diamond_320", "frames 3",
				"message Control DeviceCallback_GP pay#0#diamond_320", "frames 3",
				"click StoreGUI(Clone)/Btn_get_award", "frames 3", "click StoreGUI(Clone)/Btn_get_award", "frames 3");
			string banners = string.Empty;
			// The banner can come and go within the frames played, so 12 samples taken 30 frames
			// apart are joined and searched together.
			for (int i = 0; i < 12; i++) banners += game.Run("frames 30").Show("MissionCompletedTipsGUI(Clone)");
			Assert.Contains("TaskTips/Txt_wanchengrenwumiaoshu: 获得魔法药水 3个", banners);
			CloseStore(game).Run("click " + Hud + "/Btn_jiangli", "frames 5");
			string missions = game.Show("RewardGUI(Clone)/MissionInfo");
			Assert.Contains("Txt_miaoshu: 获得魔法药水 3个", missions);
			// 领取 in Txt_renwujindu marks the mission as ready to claim.
			Assert.Contains("Txt_renwujindu: 领取", missions);
			game.Run("click RewardGUI(Clone)/MissionInfo/MissionList/item(Clone)/Btn_lingqujiangli", "frames 3");
			missions = game.Show("RewardGUI(Clone)/MissionInfo");
			// Claiming removes the mission, and the list moves on to the next one, 镀金任意装备 1次.
			Assert.DoesNotContain("获得魔法药水", missions);
			Assert.Contains("镀金任意装备 1次", missions);
			game.Run("tap 700 1200", "frames 3");
			// 8300 is the total after both gift claims and this mission's reward.
			Assert.Contains("Txt_jinbishuliang: 8300", game.Show(Hud));
			// read back at the next start
			game.Run("quit").Start().Run("click LoginGUI(Clone)", "frames 20", "click " + Hud + "/Btn_jiangli", "frames 5");
			// The whole mission panel must read the same after a quit and a continue.
			Assert.Equal(missions, game.Show("RewardGUI(Clone)/MissionInfo"));
		}
	}

	[Fact]
	public void AchievementsAwardThemselvesOrAreClaimedInRewardGui()
	{
		using (Game game = new Game())
		{
			// the first recharge awards itself: 10 achievement points
			OpenDiamondStore(game.NewGame()).Run("message Control DeviceCallback_GP pay#0#diamond_60", "frames 3");
			CloseStore(game);
			// a gold-quality ring (20 diamonds) from the refreshed equipment store completes "get 1 gold item"
			OpenEquipmentStore(game).Run("click SteryMoudle/Btn_shuaxin", "frames 3");
			// The tap at 5,5 lies outside the store frame and closes it.
			BuyFirstWare(game).Run("tap 5 5", "frames 3");
			// OptionB switches RewardGUI(Clone) to its AchiveInfo tab.
			game.Run("click " + Hud + "/Btn_jiangli", "frames 5", "click RewardGUI(Clone)/ToggleGroup/OptionB", "frames 3");
			string achievements = game.Show("RewardGUI(Clone)/AchiveInfo");
			Assert.Contains("Txt_chengjiudianshuzhi: 10", achievements);
			// Row looks the row up by its text because the row's Scroll_NN index is not fixed.
			string row = Row(achievements, "Txt_miaoshu: 获得1件黄金装备");
			Assert.Contains(row + "/Txt_yiwancheng: 领取", achievements);
			game.Run("click RewardGUI(Clone)/AchiveInfo/AchiveList/" + row + "/Btn_lingqujiangli", "frames 3");
			achievements = game.Show("RewardGUI(Clone)/AchiveInfo");
			// The claim adds 10 points (10 to 20), and the same row moves on to the next tier,
			// 获得5件黄金装备.
			Assert.Contains("Txt_chengjiudianshuzhi: 20", achievements);
			Assert.Contains(row + "/Txt_miaoshu: 获得5件黄金装备", achievements);
			Assert.Contains("6,1,1,0", Save(game)["achievement_state"]);
		}
	}

	[Fact]
	public void RewardedVideoPaysOutForTheScreenThatAskedForIt()
	{
		using (Game game = new Game())
		{
			// init_ad#0# tells the game its video ads are ready; every video test sends it before
			// asking for a video.
			game.NewGame().Run("message Control DeviceCallback_GP init_ad#0#");
			// equipment store (132): the question's second button plays the video; its answer refreshes for free
			OpenEquipmentStore(game).Run("click SteryMoudle/Btn_shuaxin", "frames 3", "click SteryMoudle/Btn_shuaxin", "frames 3");
			Assert.Contains("Btn_quxiao/Txt_cancel: 免费刷新", game.Show("QuestionGUI(Clone)"));
			// On this question Btn_quxiao starts the video rather than cancelling, and nothing
			// changes until playVideoAD#1# arrives.
			game.Run("click QuestionGUI(Clone)/Btn_quxiao", "frames 3");
			string wares = Save(game)["equipstore_wares"];
			game.Run("message Control DeviceCallback_GP playVideoAD#1#", "frames 3");
			Assert.NotEqual(wares, Save(game)["equipstore_wares"]);
			// The diamonds are still 100, so the refresh through the video cost nothing.
			Assert.Contains("Txt_zuanshishuliang: 100", game.Show("EquipStoreGUI(Clone)/PackageItem"));
			// chapter select (125): the video before a chapter gives its award
			game.Run("tap 5 5", "frames 3").Walk(0, -1, 50).Run("click Btn_digongdown", "frames 3",
				"click ArchiveGUI(Clone)/ChapterList/Scroll_00", "frames 3");
			Assert.Contains("Award/Txt_number: 500", game.Show("AdGUI(Clone)"));
			game.Run("click AdGUI(Clone)/Btn_YES", "frames 3");
			// Btn_YES alone gives nothing; only the video's success answer closes AdGUI(Clone) and
			// shows the 500 in GainPropsGUI(Clone).
			Assert.DoesNotContain("GainPropsGUI(Clone)", game.Tree("UIManager"));
			game.Run("message Control DeviceCallback_GP playVideoAD#1#", "frames 3");
			Assert.DoesNotContain("AdGUI(Clone)", game.Tree("UIManager"));
			Assert.Contains("Txt_number: 500", game.Show("GainPropsGUI(Clone)"));
		}
	}

	[Fact]
	public void FreeDiamondsVideoAtAChaptersFirstLayerPaysAndWaitsForItsTimer()
	{
		using (Game game = new Game())
		{
			game.NewGame().Run("message Control DeviceCallback_GP init_ad#0#").Walk(0, -1, 25)
				.Run("click Btn_digongdown", "frames 3", "click ArchiveGUI(Clone)/ChapterList/Scroll_00", "frames 3", "click AdGUI(Clone)/Btn_NO", "frames 60");
			// Btn_mianfei_zhuanshi asks for a video; the video's answer pays 10 diamonds, hides
			// the button and starts a countdown from five minutes (00:04:59).
			game.Run("click FubenInfo/Btn_mianfei_zhuanshi", "frames 3", "message Control DeviceCallback_GP playVideoAD#1#", "frames 3");
			Assert.Contains("Txt_number: 10", game.Show("GainPropsGUI(Clone)"));
			Assert.Contains("Img_mianfei_zhuanshi/Txt_shuaxindaojishi: 00:04:59", game.Show("MainGUI(Clone)/FubenInfo"));
			Assert.Contains("Btn_mianfei_zhuanshi [inactive]", game.Tree("MainGUI(Clone)/FubenInfo"));
		}
	}

	// the list row (Scroll_NN) whose line ends with text
	static string Row(string shown, string text)
	{
		// Splits each line on '/' and takes the second-last part, so for
		// AchiveList/Scroll_03/Txt_miaoshu: text it returns Scroll_03; on a miss it returns "no
		// row" text, so later asserts fail and name the missing row.
		foreach (string line in shown.Split('\n'))
			if (line.EndsWith(text))
			{
				string[] parts = line.Split('/');
				return parts[parts.Length - 2];
			}
		return "no row " + text;
	}

	// saves as a pause does and gives the record
	static System.Collections.Generic.Dictionary<string, string> Save(Game game)
	{
		return game.Run("pause").Record();
	}
}
