/*
 * Exercises the bag, equipment, selling, warehouse, strengthening, reforming, potions, stat
 * points, skills, enchanting, gilding and dungeon consumables end to end. Most tests start from a
 * record built by Play.Continue, which saves a new game, overwrites chosen playerprefs keys and
 * logs back in to town. From there each test walks to a building, drives its screens with click,
 * drag and tap commands, and checks the shown text and the saved record. Rich fixes the funds and
 * the bag. ContinueAtTable rewrites a saved chapter so an enchant or gild table stands where the
 * merchant was. The record is read after a pause or a quit, once the game has written it.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;
using static Play;

/// <summary>Bag, equipment, selling, warehouse, strengthen, reform, enchant, gild, consumables, potions, stat points, skills.</summary>
public class ItemTests
{
	// A white 骷髅剑 (slot 0) as the record keeps it: id,level,quality,new#reform#main attrs#assist attrs#enchant
	const string Sword = "1100,0,0,0#-1,0#4,10@3,19#8,10@6,5#";
	const string Bag = "MainGUI(Clone)/Btn_beibao";
	const string Slot = "PackageItem/Props/Slot(Clone)";

	static Game Rich(Game game, string props)
	{
		// props is the '|'-joined item list that replaces the whole bag. Gold and diamonds become
		// 100000 and 1000, and player_money_random is set to 0 alongside them.
		return Continue(game, "player_money_random\t0", "player_curr_gold\t100000", "player_curr_diamond\t1000", "props_state\t" + props);
	}

	static string Gold(Game game)
	{
		// Reads the gold label of PackageItem, so a screen that contains the bag has to be open.
		return game.Show("PackageItem/Txt_jinbishuliang");
	}

	// ---------------------------------------------------------------- bag

	[Fact]
	public void BagListsTheFirstItemsSwitchesTabsShowsDetailsAndALockedItemCannotBeBatchDeleted()
	{
		using (Game game = new Game())
		{
			game.NewGame().Run("click " + Bag, "frames 5");
			string bag = game.Show("PackageItem/Props");
			// A new game's bag shows stacks of 5, 3 and 2.
			Assert.Contains("Slot(Clone)/Txt_number: 5", bag);
			Assert.Contains("Slot(Clone)/Txt_number: 3", bag);
			Assert.Contains("Slot(Clone)/Txt_number: 2", bag);
			game.Run("click PackageGUI(Clone)/ToggleGroup/OptionB");
			// OptionB switches tabs, and the equipment panel is then inactive.
			Assert.Contains("EquipmentItem [inactive]", game.Tree("PackageGUI(Clone)"));
			game.Run("click PackageGUI(Clone)/ToggleGroup/OptionA", "click " + Slot + "/Btn_click");
			Assert.Contains("Txt_zhaungbeimingcheng: 小生命药水", game.Show("PropsInfoItem"));
			// Btn_weishangsuo locks the item, and the info panel then offers Btn_shangsuo.
			game.Run("click PropsInfoItem/Btn_weishangsuo");
			Assert.Contains("Btn_shangsuo (Button)", game.Tree("PropsInfoItem"));
			game.Run("click PackageItem/Tg_piliang_del", "click " + Slot + "/Btn_click");
			// With batch delete on, the locked item can't be ticked, so the confirm button stays
			// inactive.
			Assert.Contains("Btn_piliangchushouqueren [inactive]", game.Tree("PackageItem"));
			// Once the item is unlocked, the tick and the confirm go through, and item 1010 is
			// gone from props_state.
			game.Run("click PropsInfoItem/Btn_shangsuo", "click " + Slot + "/Btn_click", "click PackageItem/Btn_piliangchushouqueren", "pause");
			Assert.DoesNotContain("1010,", game.Record()["props_state"]);
		}
	}

	[Fact]
	public void DraggingTheWeaponOffAndBackRecomputesAttackAndDoubleClickTakesOffTheHelmet()
	{
		using (Game game = new Game())
		{
			game.NewGame().Run("click " + Bag, "frames 5");
			Assert.Contains("Txt_gongjizhi: 40-59", game.Show("EquipmentItem/Txt_gongjizhi"));
			game.Run("drag EquipmentList/Img_wuqidikuang " + Slot);
			// Dragging the worn weapon into the bag drops attack from 40-59 to 30-40.
			Assert.Contains("Txt_gongjizhi: 30-40", game.Show("EquipmentItem/Txt_gongjizhi"));
			game.Run("click " + Slot + "/Btn_click");
			Assert.Contains("骷髅剑", game.Show("PropsInfoItem"));
			// Clicking the sword in the bag shows its info, and the attack panel shows 40-59 in
			// green.
			Assert.Contains("<color=green>40</color>-<color=green>59</color>", game.Show("EquipmentItem/Txt_gongjizhi"));
			game.Run("drag " + Slot + " EquipmentList/Img_wuqidikuang");
			Assert.Contains("Txt_gongjizhi: 40-59", game.Show("EquipmentItem/Txt_gongjizhi"));
			Assert.Contains("Txt_fangyuzhi: 24", game.Show("EquipmentItem/Txt_fangyuzhi"));
			// Two clicks on the helmet slot take the helmet off. Defence goes from 24 to 19, and
			// after quit item 1101 is the fourth entry of props_state and is absent from
			// equipment_state.
			game.Run("click EquipmentList/Img_toukuidikuang/Slot(Clone)/Btn_click", "click EquipmentList/Img_toukuidikuang/Slot(Clone)/Btn_click");
			Assert.Contains("Txt_fangyuzhi: 19", game.Show("EquipmentItem/Txt_fangyuzhi"));
			game.Run("quit");
			Assert.DoesNotContain("1101,", game.Record()["equipment_state"]);
			Assert.StartsWith("1101,", game.Record()["props_state"].Split('|')[3]);
		}
	}

	[Fact]
	public void UnlockingABagPageCostsGoldAndIsRefusedWhenGoldIsShort()
	{
		using (Game game = new Game())
		{
			game.NewGame().Run("click " + Bag, "frames 5", "click PackageItem/ToggleGroup/Page2/UnLock", "frames 2");
			Assert.Contains("+2000", game.Show("QuestionGUI(Clone)"));
			// With 1000 gold, confirming the 2000-gold unlock changes nothing: package_count stays
			// 1 and gold stays 1000.
			game.Run("click QuestionGUI(Clone)/Btn_queren", "frames 2", "pause");
			Assert.Equal("1", game.Record()["package_count"]);
			Assert.Contains("Txt_jinbishuliang: 1000", Gold(game));

			// Rich continues from a fresh save, so gold starts at 100000, and the unlock leaves
			// 98000.
			Rich(game, "1010,5,0").Run("click " + Bag, "frames 5", "click PackageItem/ToggleGroup/Page2/UnLock", "frames 2", "click QuestionGUI(Clone)/Btn_queren", "frames 2");
			Assert.Contains("Txt_jinbishuliang: 98000", Gold(game));
			// Line endings are normalised before the check. On the unlocked page the UnLock child
			// is inactive.
			Assert.Contains("Page2 (Toggle)\n    UnLock [inactive]", game.Tree("PackageItem/ToggleGroup").Replace("\r", ""));
			game.Run("pause");
			Assert.Equal("2", game.Record()["package_count"]);
		}
	}

	[Fact]
	public void OneKeySellSellsWhiteAndBlueEquipmentAndBatchSellSellsTheTickedItems()
	{
		using (Game game = new Game())
		{
			// The bag holds a quality 0 sword, a quality 2 item 1104 and a potion. One-key sell
			// offers 20 gold and sells only the sword: 100000 becomes 100020.
			Rich(game, Sword + "|1104,0,2,0#-1,0#4,10#8,10#|1010,5,0").Walk(0, 1, 25).Run("click img_shangpu/Btn_qianghua", "frames 5", "click PackageItem/Btn_yijianchushou", "frames 2");
			Assert.Contains("+20", game.Show("QuestionGUI(Clone)"));
			game.Run("click QuestionGUI(Clone)/Btn_queren", "frames 2");
			Assert.Contains("Txt_jinbishuliang: 100020", Gold(game));
			game.Run("pause");
			Assert.Equal("1104,0,2,0#-1,0#4,10#8,10#|1010,5,0", game.Record()["props_state"]);
			// Batch sell with the quality 2 item ticked pays 40 more, so 100020 becomes 100060 and
			// only the potion is left.
			game.Run("click PackageItem/Tg_piliang_chushou", "click " + Slot + "/Btn_click", "click PackageItem/Btn_piliangchushouqueren", "frames 2", "pause");
			Assert.Contains("Txt_jinbishuliang: 100060", Gold(game));
			Assert.Equal("1010,5,0", game.Record()["props_state"]);
		}
	}

	[Fact]
	public void BatchSellDropsTheTicksOfAPageLeftSoAnItemTickedAgainIsPaidOnce()
	{
		using (Game game = new Game())
		{
			Rich(game, "1104,0,2,0#-1,0#4,10#8,10#|1010,5,0").Walk(0, 1, 25).Run("click img_shangpu/Btn_qianghua", "frames 5", "click PackageItem/Tg_piliang_chushou", "click " + Slot + "/Btn_click");
			// Switching to page 2 and back drops the earlier tick. Ticking again and confirming
			// pays 40 once: 100000 becomes 100040, not 100080.
			game.Run("click PackageItem/ToggleGroup/Page2", "click PackageItem/ToggleGroup/Page1", "click " + Slot + "/Btn_click", "click PackageItem/Btn_piliangchushouqueren", "frames 2", "pause");
			Assert.Contains("Txt_jinbishuliang: 100040", Gold(game));
			Assert.Equal("1010,5,0", game.Record()["props_state"]);
		}
	}

	[Fact]
	public void AnItemOfAnUnknownTemplateInTheRecordIsLeftOutSoTheBagsItemsCanBeDeleted()
	{
		using (Game game = new Game())
		{
			// Template 9999 doesn't exist. The record still loads, and the potion can be
			// batch-deleted, leaving no 1010 entry.
			Rich(game, "9999,0,0,0#-1,0#4,10#8,10#|1010,5,0").Run("click " + Bag, "frames 5", "click PackageItem/Tg_piliang_del", "click " + Slot + "/Btn_click", "click PackageItem/Btn_piliangchushouqueren", "pause");
			Assert.DoesNotContain("1010,", game.Record()["props_state"]);
		}
	}

	// ---------------------------------------------------------------- warehouse

	[Fact]
	public void WarehouseTakesItemsInAndGivesBackTheOneShownOnItsSecondPage()
	{
		using (Game game = new Game())
		{
			string[] stored = new string[22];
			// Twenty-one copies of 1101 come first, so the 1102 at the end is on the warehouse's
			// second page, which inventory_state 2 makes available.
			for (int i = 0; i < 21; i++) stored[i] = "1101,0,1,0#-1,0#6,5#8,10#";
			stored[21] = "1102,0,0,0#-1,0#1,85#6,4#";
			Continue(game, "inventory_state\t2", "inventory_props_state\t" + string.Join("|", stored)).Walk(1, 0, 25).Run("click Btn_cangkudown", "frames 5");
			// Dragging the bag's potion into the warehouse appends it to inventory_props_state.
			game.Run("click PackageItem/ToggleGroup/Page1", "drag " + Slot + " SteryMoudle/Props_cangku/Slot(Clone)", "pause");
			Assert.DoesNotContain("1010,", game.Record()["props_state"]);
			Assert.EndsWith("|1010,5,0", game.Record()["inventory_props_state"]);
			game.Run("click SteryMoudle/ToggleGroup_cangku/Page2", "drag SteryMoudle/Props_cangku/Slot(Clone) " + Slot, "pause");
			Assert.Contains("1102,", game.Record()["props_state"]);
			Assert.DoesNotContain("1102,", game.Record()["inventory_props_state"]);
			// 22 entries plus the potion, less 1102, leaves 22.
			Assert.Equal(22, game.Record()["inventory_props_state"].Split('|').Length);
		}
	}

	[Fact]
	public void APotionTakenOutStacksOntoTheBagsStackAndAFullBagTakesNoMore()
	{
		using (Game game = new Game())
		{
			string[] bag = new string[20];
			// Nineteen swords plus a stack of 5 potions make 20 bag entries. The warehouse holds 3
			// of 1010 and one each of 1012 and 1013.
			for (int i = 0; i < 19; i++) bag[i] = Sword;
			bag[19] = "1010,5,0";
			Continue(game, "props_state\t" + string.Join("|", bag), "inventory_props_state\t1010,3,0|1012,1,0|1013,1,0").Walk(1, 0, 25).Run("click Btn_cangkudown", "frames 5");
			game.Run("drag SteryMoudle/Props_cangku/Slot(Clone) " + Slot, "pause");
			// The 3 potions taken out join the bag's stack of 5, making 8 in the same entry.
			Assert.EndsWith("|1010,8,0", game.Record()["props_state"]);
			// Item 1012 takes a new entry and brings the bag to 21. The last drag, of 1013, is
			// refused with the full-bag tip.
			game.Run("drag SteryMoudle/Props_cangku/Slot(Clone) " + Slot, "drag SteryMoudle/Props_cangku/Slot(Clone) " + Slot, "frames 2", "pause");
			Assert.Contains("背包已满!", game.Show("TipsInfoGUI(Clone)"));
			Assert.Equal(21, game.Record()["props_state"].Split('|').Length);
			// Only the refused 1013 is left in the warehouse.
			Assert.Equal("1013,1,0", game.Record()["inventory_props_state"]);
		}
	}

	[Fact]
	public void UnlockingAWarehousePageCosts3000Gold()
	{
		using (Game game = new Game())
		{
			// Unlocking warehouse page 2 is offered at 3000 gold.
			Rich(game, "1010,5,0").Walk(1, 0, 25).Run("click Btn_cangkudown", "frames 5", "click SteryMoudle/ToggleGroup_cangku/Page2/UnLock", "frames 2");
			Assert.Contains("+3000", game.Show("QuestionGUI(Clone)"));
			game.Run("click QuestionGUI(Clone)/Btn_queren", "frames 2", "pause");
			// 100000 less 3000 is 97000, and inventory_state becomes 2.
			Assert.Contains("Txt_jinbishuliang: 97000", Gold(game));
			Assert.Equal("2", game.Record()["inventory_state"]);
		}
	}

	// ---------------------------------------------------------------- strengthen, reform

	[Fact]
	public void StrengthenPaysGoldAndRaisesTheItemOneLevelWhichSurvivesARestart()
	{
		using (Game game = new Game())
		{
			// Two identical swords: the first goes to MainProp to be raised, the second to
			// AdditionProp as material.
			Rich(game, Sword + "|" + Sword).Walk(-1, 0, 25).Run("click img_qianghua/Btn_qianghua", "frames 5", "click PackageItem/ToggleGroup/Page1");
			game.Run("drag " + Slot + " StrengthenArea/MainProp", "drag " + Slot + " StrengthenArea/AdditionProp");
			string info = game.Show("StrengthenMoudle");
			// One level costs 150 gold at a 90% success rate.
			Assert.Contains("Txt_xiaohao: 150", info);
			Assert.Contains("成功率:90%", info);
			game.Run("click StrengthenMoudle/Btn_qianghuaanniu", "frames 2");
			Assert.Contains("强化成功!", game.Show("TipsInfoGUI(Clone)"));
			Assert.Contains("MainProp/Txt_strengthen: +1", game.Show("StrengthenArea"));
			Assert.Contains("Txt_jinbishuliang: 99850", Gold(game));
			game.Run("quit");
			// The level field goes from 0 to 1 and the attributes grow: 10 to 12, 19 to 22, 10 to
			// 20, 5 to 6. The material sword is gone, leaving one entry.
			Assert.Equal("1100,1,0,0#-1,0#4,12@3,22#8,20@6,6#", game.Record()["props_state"]);
			game.Start().Run("click LoginGUI(Clone)", "frames 20", "click " + Bag, "frames 5");
			Assert.Contains("Slot(Clone)/Txt_strengthen: +1", game.Show("PackageItem/Props"));
		}
	}

	[Fact]
	public void StrengthenIsRefusedWhenGoldIsShort()
	{
		using (Game game = new Game())
		{
			// Gold is set to 100, which is below the 150 the step costs.
			Continue(game, "player_money_random\t0", "player_curr_gold\t100", "props_state\t" + Sword + "|" + Sword).Walk(-1, 0, 25);
			game.Run("click img_qianghua/Btn_qianghua", "frames 5", "click PackageItem/ToggleGroup/Page1", "drag " + Slot + " StrengthenArea/MainProp", "drag " + Slot + " StrengthenArea/AdditionProp");
			game.Run("click StrengthenMoudle/Btn_qianghuaanniu", "frames 2");
			Assert.Contains("不足", game.Show("TipsInfoGUI(Clone)"));
			// The refusal changes neither the item's level nor the gold.
			Assert.DoesNotContain("Txt_strengthen: +1", game.Show("StrengthenArea"));
			Assert.Contains("Txt_jinbishuliang: 100", Gold(game));
		}
	}

	[Fact]
	public void ReformRerollsTheChosenAssistAttributeAndEachReformCostsMore()
	{
		using (Game game = new Game())
		{
			Rich(game, Sword).Walk(-1, 0, 25).Run("click img_qianghua/Btn_xiulian", "frames 5", "click PackageItem/ToggleGroup/Page1", "drag " + Slot + " ReformArea/MainProp");
			Assert.Contains("选择一条辅助属性进行洗炼", game.Show("ReformMoudle"));
			// Picking an assist attribute line shows the first reform's cost of 200.
			game.Run("click ReformMoudle/Attr_List/item(Clone)/Btn_click");
			Assert.Contains("Txt_xiaohao: 200", game.Show("ReformMoudle"));
			game.Run("click ReformMoudle/Btn_gaizaoanniu", "frames 2");
			Assert.Contains("洗炼成功!", game.Show("TipsInfoGUI(Clone)"));
			// After one reform the next costs 300, and gold has gone from 100000 to 99800.
			Assert.Contains("Txt_xiaohao: 300", game.Show("ReformMoudle"));
			Assert.Contains("Txt_jinbishuliang: 99800", Gold(game));
			game.Run("pause", "pause", "quit");
			string[] props = game.Record()["props_state"].Split('|');
			Assert.Single(props);
			// The sword's reform field changes from -1,0 to 0,1, and the bag still has a single
			// entry.
			Assert.StartsWith("1100,0,0,0#0,1#", props[0]);
		}
	}

	// ---------------------------------------------------------------- potions, stat points, skills

	[Fact]
	public void PotionStoreSellsABuffPotionForDiamondsAndGreysItOutOnceDrunk()
	{
		using (Game game = new Game())
		{
			Rich(game, "1010,5,0").Walk(0, 1, 25).Run("click img_shangpu/Btn_qianghua", "frames 5");
			// Scroll_00 is a potion not yet drunk, so its grey image is inactive.
			Assert.Contains("Img_yingong_hui [inactive]", game.Run("click StorePropList/Scroll_00/Btn_click").Tree("SteryMoudle/Btn_yinyong"));
			game.Run("click SteryMoudle/Btn_yinyong", "frames 2", "pause");
			// Buying and drinking it takes 20 diamonds, 1000 becoming 980.
			Assert.Contains("Txt_zuanshishuliang: 980", game.Show("PackageItem/Txt_zuanshishuliang"));
			// Selecting another entry and then Scroll_00 again refreshes the panel, which now
			// shows the grey image. potion_state is saved as 8,1020.
			Assert.Contains("Img_yingong_hui (Image)", game.Run("click StorePropList/Scroll_01/Btn_click", "click StorePropList/Scroll_00/Btn_click").Tree("SteryMoudle/Btn_yinyong"));
			Assert.Equal("8,1020", game.Record()["potion_state"]);
		}
	}

	[Fact]
	public void AStatPointRaisesItsAttributeAndTheResetPotionGivesThemBack()
	{
		using (Game game = new Game())
		{
			Rich(game, "1010,5,0").Run("click " + Bag, "frames 5", "click PackageGUI(Clone)/ToggleGroup/OptionB", "frames 2");
			// A continued game starts with 3 stat points, and adding one leaves 2, with that
			// attribute at Lv 1.
			Assert.Contains("Txt_jiachengdian: 3", game.Show("SkillItem/Txt_jiachengdian"));
			game.Run("click SkillItem/MainStatpoint/item(Clone)/Btn_jiachenganniu", "frames 2");
			Assert.Contains("Txt_jiachengdian: 2", game.Show("SkillItem/Txt_jiachengdian"));
			Assert.Contains("Txt_level: Lv 1", game.Show("SkillItem/MainStatpoint/item(Clone)"));
			// closing the bag shows the bag's guide (two pages), the second time the strengthen guide
			game.Run("click PackageGUI(Clone)/Btn_guanbi", "frames 3", "tap 700 1200", "frames 10", "tap 700 1200", "frames 10", "click " + Bag, "frames 5", "pause");
			// The bag is reopened before the checks, and statpoint_state has saved 1,1.
			Assert.Contains("Txt_xueliangshuzhi: <color=white>635/635</color>", game.Show("EquipmentItem/Txt_xueliangshuzhi"));
			Assert.Equal("1,1", game.Record()["statpoint_state"]);
			game.Run("click PackageGUI(Clone)/Btn_guanbi", "frames 3", "tap 700 1200", "frames 10").Walk(0, 1, 25).Run("click img_shangpu/Btn_qianghua", "frames 5");
			// Scroll_02 is the reset potion, and using it asks for confirmation first.
			game.Run("click StorePropList/Scroll_02/Btn_click", "click SteryMoudle/Btn_yinyong", "frames 2");
			Assert.Contains("技能重置药水", game.Show("QuestionGUI(Clone)"));
			game.Run("click QuestionGUI(Clone)/Btn_queren", "frames 2", "pause");
			// The reset returns the point, making stat_point 3 again, and empties statpoint_state.
			// Diamonds go from 1000 to 950.
			Assert.Equal("3", game.Record()["stat_point"]);
			Assert.Equal("", game.Record()["statpoint_state"]);
			Assert.Contains("Txt_zuanshishuliang: 950", game.Show("PackageItem/Txt_zuanshishuliang"));
		}
	}

	[Fact]
	public void LearningTheLeftSkillOfATreeIsSavedAndReadBack()
	{
		using (Game game = new Game())
		{
			game.NewGame().Run("click " + Bag, "frames 5", "click PackageGUI(Clone)/ToggleGroup/OptionB", "frames 2");
			game.Run("click SkillItem/AssistSkills/item(Clone)/Btn_left", "click SkillItem/AssistSkills/item(Clone)/Btn_learn_left", "frames 2", "quit");
			// Learning the left skill of the first tree saves skill_state as 11,0.
			Assert.Equal("11,0", game.Record()["skill_state"]);
			game.Start().Run("click LoginGUI(Clone)", "frames 20", "pause");
			// After a fresh login the pause writes 11,0 again, so it was read back unchanged.
			Assert.Equal("11,0", game.Record()["skill_state"]);
		}
	}

	[Fact]
	public void ASkillConsumableLearnedOnTheSecondTreeIsInTheDungeonsConsumablesList()
	{
		using (Game game = new Game())
		{
			// player_attr and skill_state 12,0 are set in the record. In the dungeon, opening the
			// consumables list shows that skill at Scroll_03.
			Continue(game, "player_attr\t900000,2,0", "skill_state\t12,0").Walk(0, -1, 25).Run("click Btn_digongdown", "frames 3", "click ChapterList/Scroll_00", "frames 60", "click Tg_gjl_zankai", "frames 5");
			game.Run("click Props_List/Scroll_03/Btn_click", "frames 2");
			Assert.Contains("Txt_gongjumingcheng: 寻宝术", game.Show("Props_module"));
		}
	}

	// ---------------------------------------------------------------- enchant, gild

	/// <summary>A chapter left at its store layer, continued with an enchant or gild table (ui 108/109) where the merchant stood; a tap walks there and opens it.</summary>
	static Game ContinueAtTable(Game game, string table, string props)
	{
		// Entering the first chapter and quitting saves the chapter's units in
		// continue_scene_unit_details, where the merchant appears as #115,npc_shenmi_shangren.
		game.NewGame().Walk(0, -1, 25).Run("click Btn_digongdown", "frames 3", "click ArchiveGUI(Clone)/ChapterList/Scroll_00", "frames 60", "quit");
		string file = Path.Combine(game.SaveDir, "playerprefs.txt");
		Dictionary<string, string> record = game.Record();
		// Swapping that text puts the given table in the merchant's place, as 108,... or 109,-1.
		// If the text isn't found the record keeps the merchant.
		record["continue_scene_unit_details"] = record["continue_scene_unit_details"].Replace("#115,npc_shenmi_shangren", "#" + table);
		record["props_state"] = props;
		List<string> lines = new List<string>();
		foreach (KeyValuePair<string, string> kv in record) lines.Add(kv.Key + "\t" + kv.Value);
		// The whole record is written back, one key, a tab and the value per line, replacing the
		// file.
		File.WriteAllLines(file, lines);
		// the continue question's button swallows the next touch
		return game.Start().Run("click LoginGUI(Clone)", "frames 20", "click QuestionGUI(Clone)/Btn_queren", "frames 60", "tap 360 950", "frames 5", "tap 360 950", "frames 120");
	}

	[Fact]
	public void EnchantAtTheTableShowsTheRollCostsMpAndUsesTheStone()
	{
		using (Game game = new Game())
		{
			ContinueAtTable(game, "108,npc_shenmi_shangren", Sword + "|1030,3,0").Run("click PackageItem/ToggleGroup/Page1");
			game.Run("drag " + Slot + " EnchantArea/MainProp");
			// With only the sword in place the module asks for a material.
			Assert.Contains("请放入附魔材料", game.Show("EnchantMoudle"));
			// The stack of three 1030 is the enchant material.
			game.Run("drag " + Slot + " EnchantArea/FirEnchant");
			string info = game.Show("EnchantMoudle");
			Assert.Contains("Txt_xiaohao: 20", info);
			Assert.Contains("Attr0/Txt_shuzhixing: 攻击力 3-8", info);
			// The module shows the 20 cost, the attack roll and its 20% rate before the button is
			// pressed.
			Assert.Contains("Rate1/Txt_value: 20%", info);
			game.Run("click EnchantMoudle/Btn_dianshichengjin");
			Assert.Contains("EnchantResult/Txt_Result: ", game.Show("EnchantMoudle"));
			// closing the screen (a touch outside it) gives the bag's sword back to the bag, not to the chapter's finds
			Assert.Contains("80/100", game.Run("frames 40", "tap 10 10", "frames 3", "pause").Show("FubenInfo/PlayerAttrList/Txt_mofashuzhi"));
			// MP has gone from 100 to 80 by the 20 cost, and the material stack has gone from 3 to
			// 2, still ahead of the sword.
			Assert.StartsWith("1030,2,0|1100,", game.Record()["props_state"]);
			Assert.Equal("", game.Record()["continue_props_state"]);
		}
	}

	[Fact]
	public void GildAtTheTableRaisesTheItemToGold()
	{
		using (Game game = new Game())
		{
			ContinueAtTable(game, "109,-1", Sword).Run("click PackageItem/ToggleGroup/Page1", "drag " + Slot + " GildArea/MainProp", "click GildMoudle/Btn_dianshichengjin", "frames 3");
			Assert.Contains("装备已炼金成功", game.Show("QuestionGUI(Clone)"));
			// After gilding, the button goes inactive.
			Assert.Contains("Btn_dianshichengjin [inactive]", game.Tree("GildMoudle"));
			game.Run("pause");
			// The item's quality field goes from 0 to 2.
			Assert.StartsWith("1100,0,2,", game.Record()["props_state"]);
		}
	}

	// ---------------------------------------------------------------- consumables in a dungeon

	[Fact]
	public void TheConsumablesBarRefusesAPotionAtFullHpAndTakesTheScrollDraggedOntoIt()
	{
		using (Game game = new Game())
		{
			game.NewGame().Walk(0, -1, 25).Run("click Btn_digongdown", "frames 3", "click ChapterList/Scroll_00", "frames 60");
			// A new game's consumables bar holds 5 potions, and at full HP using one is refused.
			Assert.Contains("Slot(Clone)/Txt_number: 5", game.Show("FubenInfo/Equip_Props"));
			game.Run("click FubenInfo/Equip_Props/Slot(Clone)/Btn_click", "frames 2");
			Assert.Contains("满血状态!", game.Show("TipsInfoGUI(Clone)"));
			// Props_List/Scroll_02 dragged onto that slot replaces the potion, and clicking it
			// asks whether to return to town.
			game.Run("click Tg_gjl_zankai", "frames 5", "drag Props_List/Scroll_02 FubenInfo/Equip_Props/Slot(Clone)", "click FubenInfo/Equip_Props/Slot(Clone)/Btn_click", "frames 2");
			Assert.Contains("确认返回小镇？", game.Show("QuestionGUI(Clone)"));
			game.Run("pause");
			// equip_prop_state saves the bar's four slots joined by '|'.
			Assert.Equal("1013|1012|0|0", game.Record()["equip_prop_state"]);
		}
	}
}
