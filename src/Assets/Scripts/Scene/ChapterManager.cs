/*
 * Loads the dungeon chapter tables from binary .dat files into static dictionaries and restores
 * the player's chapter progress from PlayerPrefs. It also spawns boxes, runes, traps and NPCs as
 * collection units on navigation nodes, and drives entry into chapters and layers. Most tables are
 * keyed by a composite long, the chapter or layer id shifted left 32 bits plus a mode or sub id.
 * LoadAllChapterFromDat must run before any lookup: it fills the lookup tables, builds temporary
 * distribution maps that each Chapter.Init consumes, links each chapter to its successor, and then
 * applies saved state. SaveChapterState writes the pipe and comma strings that LoadChapterState
 * and LoadCurrAwardChapter parse back.
 */
using System.Collections.Generic;

using UnityEngine;
using ComponentEngine;
using AssetEngine;


//地宫篇章数据管理类

public class ChapterManager
{
	/// <summary>
	/// Chapters keyed by iRefId = (iChapterID &lt;&lt; 32) + iMode; for example chapter 101 in mode
	/// 1 has key 433791696897.
	/// </summary>
	private static Dictionary<long, Chapter> allChapter = new Dictionary<long, Chapter>();
	/// <summary>
	/// Per-layer monster and secret-room monster range tables, both filled from the same rows of
	/// ti_scene_guaiwu.dat.
	/// </summary>
	private static Dictionary<long, DistriRange[]> layerMonsterDis = new Dictionary<long, DistriRange[]>();
	private static Dictionary<long, DistriRange[]> layerBoxMonsterDis = new Dictionary<long, DistriRange[]>();
	/// <summary>
	/// Key (group &lt;&lt; 32) + box type maps to a range id, which maps to one DistriRange per
	/// layer slot (index box_id - 1).
	/// </summary>
	private static Dictionary<long, Dictionary<int, DistriRange[]>> chapterBoxDis = new Dictionary<long, Dictionary<int, DistriRange[]>>();
	/// <summary>
	/// Key (layer &lt;&lt; 32) + distribution id maps to the candidate monster ids that
	/// GetGoldMonster picks from.
	/// </summary>
	private static Dictionary<long, List<int>> goldMonsterDis = new Dictionary<long, List<int>>();
	private static Dictionary<int, Trap> allTrap = new Dictionary<int, Trap>();
	private static Dictionary<int, Rune> allRune = new Dictionary<int, Rune>();
	private static Dictionary<int, Npc> allNpc = new Dictionary<int, Npc>();
	private static Dictionary<int, Dungeon> allDungeon = new Dictionary<int, Dungeon>();
	private static Dictionary<int, DungeonBoss> allDungeonBoss = new Dictionary<int, DungeonBoss>();
	private static Dictionary<int, TreasureChests> allTreasureChests = new Dictionary<int, TreasureChests>();
	private static Dictionary<int, ModulePos> allSceneModule = new Dictionary<int, ModulePos>();
	private static Dictionary<int, GuideLayerDetails> allGuideLayerDetails = new Dictionary<int, GuideLayerDetails>();

	/// <summary>
	/// Paid-revive cost steps parsed from setup data; GetReliveConsume picks the step matching
	/// iCurrReliveTime.
	/// </summary>
	private static List<ReliveConsum> reliveConsumeList = new List<ReliveConsum>();
	public static int iCurrReliveTime = 0;		//玩家当前付费复活的次数

	public static Chapter currChapter = null;	//当前章节
	public static Chapter FastChapter = null;	//最近打通的章节
	
	/// <summary>
	/// Guide layers already handled; GetGuideLayerDetails returns null for any layer listed here,
	/// and SaveChapterState persists the list.
	/// </summary>
	private static List<int> hadGuideLayer = new List<int>();

	//挂机章节奖励
	public static Dictionary<int, Chapter> currAwardChapter = new Dictionary<int, Chapter>();	//key:篇章模式，value 最新的可领奖励地宫层数(当前层数)
	public static string enchant_table_model = null;
	public static string overgild_table_model = null;
	public static string gold_model = null;
	public static string ceramics_model = null;
	public static string enchant_model = null;
	public static string travel_model = null;
	public static string dungeon_trigger_model = null;

	public static int iFinishChapterCount = 0;

	/// <summary>
	/// Running id counters, pre-incremented per spawn, so the first trigger unit gets 100001 and
	/// the first box, rune or trap gets 200001; nothing here resets them.
	/// </summary>
	private static int COLLECTION_ID = 100000;		//收集类
	private static int MECHANSIAM_ID = 200000;		//机关类

	public ChapterManager()
	{

	}
	
	/// <summary>
	/// 获取某模式下的所有章节
	/// </summary>
	public static List<Chapter> GetChapterList(int mode)
	{
		// Linear scan over every chapter, so the result keeps the dictionary's enumeration order
		// and is empty for an unknown mode.
		List<Chapter> ret = new List<Chapter>();
		foreach (Chapter item in allChapter.Values)
		{
			if (item.iMode == mode)
			{
				ret.Add(item);
			}
		}
		return ret;
	}


	/// <summary>
	/// 获得指定层的怪物分布
	/// </summary>
	/// <param name="layer">构造的关卡id</param>
	/// <param name="number">怪物数量</param>
	public static List<int> GetLayerMonsterDis(long layer, int number)
	{
		// Returns null when no distribution row was loaded for this layer key or when a "-1" row
		// removed it.
		if (layerMonsterDis.ContainsKey(layer))
		{
			// The per-range counts for number are expanded into a candidate pool, and
			// Chapter.RandomList draws number entries from that pool.
			int[] avg_pick = Distriution.DistriutionFixValueToArray(number, layerMonsterDis[layer]);
			List<int> cache_monster = new List<int>();
			Chapter.InitPropList(avg_pick, layerMonsterDis[layer], ref cache_monster);

			return Chapter.RandomList(number, ref cache_monster);
		}

		return null;
	}
	
	/// <summary>
	/// 获得指定箱子洞口密怪数量
	/// </summary>
	public static List<int> GetLayerBoxMonsterDis(long layer, int number)
	{
		// Same pipeline as GetLayerMonsterDis, but it reads the secret-room table from the second
		// string of each ti_scene_guaiwu.dat row.
		if (layerBoxMonsterDis.ContainsKey(layer))
		{
			int[] avg_pick = Distriution.DistriutionFixValueToArray(number, layerBoxMonsterDis[layer]);
			List<int> cache_monster = new List<int>();
			Chapter.InitPropList(avg_pick, layerBoxMonsterDis[layer], ref cache_monster);

			return Chapter.RandomList(number, ref cache_monster);
		}

		return null;
	}

	/// <summary>
	/// 检查章节详情是否带新手指引
	/// </summary>
	/// <param name="guide">指定新手指引</param>
	public static void CheckGuideLayerDetails(int guide)
	{
		if (allGuideLayerDetails == null)
			return;
		// Marks every guide layer linked to this guide id so that GetGuideLayerDetails stops
		// returning it; because hadGuideLayer is a List, a repeated call adds duplicates.
		foreach (KeyValuePair<int, GuideLayerDetails> iter in allGuideLayerDetails)
		{
			if (iter.Value.iLinkGuideId == guide)
				hadGuideLayer.Add(iter.Key);
		}
	}

	public static GuideLayerDetails GetGuideLayerDetails(int layer)
	{
		// A layer is served at most until it is marked. A layer with no linked guide (id <= 0) is
		// marked on its first fetch, so it is returned once. A layer with a guide keeps being
		// returned until CheckGuideLayerDetails marks it.
		if (hadGuideLayer.Contains(layer))
			return null;
		if (!allGuideLayerDetails.ContainsKey(layer))
			return null;
		if (allGuideLayerDetails[layer].iLinkGuideId <= 0)
			hadGuideLayer.Add(layer);
		return allGuideLayerDetails[layer];
	}

	public static ModulePos GetModulePos(int id)
	{
		if (allSceneModule.ContainsKey(id))
		{
			return allSceneModule[id];
		}
		return null;
	}

	public static Rune GetRune(int id)
	{
		if (allRune.ContainsKey(id))
		{
			return allRune[id];
		}

		return null;
	}

	public static Dungeon GetDungeon(int id)
	{
		if (allDungeon.ContainsKey(id))
		{
			return allDungeon[id];
		}

		return null;
	}

	public static DungeonBoss GetDungeonBoss(int id)
	{
		if (allDungeonBoss.ContainsKey(id))
		{
			return allDungeonBoss[id];
		}

		return null;
	}
	
	public static void CalcRuneAffectAttr(ref Dictionary<EnumAttrType, int> attr_list, int rune_id, int count)
	{
		if (!allRune.ContainsKey(rune_id))
			return;
		Rune item = allRune[rune_id];
		// affactAttr and affactValue are read in parallel by index. Each value is scaled by count
		// and added to any existing total; for example, an existing total of 10 plus value 5 with
		// count 3 gives 25.
		for (int i = 0; i < item.affactAttr.Length; i++)
		{
			EnumAttrType type = item.affactAttr[i];
			if (attr_list.ContainsKey(type))
			{
				attr_list[type] = attr_list[type] + item.affactValue[i] * count;
			}
			else
			{ 
				attr_list.Add(type, item.affactValue[i] * count);
			}
		}
	}

	public static int GetGoldMonster(long layer)
	{
		if (goldMonsterDis.ContainsKey(layer))
		{
			// Random.Range with int arguments excludes the upper bound, so any index from 0 to
			// Count - 1 can be chosen; the method returns -1 when the layer key has no entry.
			return goldMonsterDis[layer][UnityEngine.Random.Range(0, goldMonsterDis[layer].Count)];
		}

		return -1;
	}

	public static Dictionary<int, DistriRange[]> GetLayerBoxDis(long layer)
	{
		// Returns the shared inner dictionary itself, not a copy, so changes made by the caller
		// affect later lookups.
		if (chapterBoxDis.ContainsKey(layer))
		{
			return chapterBoxDis[layer];
		}

		return null;
	}
	
	/// <summary>
	/// 在已经存在的node节点上生成箱子
	/// </summary>
	public static void LoadBox(int box_id, NavNode node, bool had_trigger, bool first_born = true, int assign_drop = -1)
	{
		// Unknown box ids spawn nothing and leave the node's trigger untouched.
		if (!allTreasureChests.ContainsKey(box_id))
			return;
		TreasureChests item = allTreasureChests[box_id];

		MilitaryBornSync born = new MilitaryBornSync();
		born.bigType = ComponentEngine.EUnitType.ECollection;
		born.iAssignDropId = assign_drop;
		born.smallType = (int)ECollectionType.ETreasureChests;
		born.iLevel = item.iQuality;
		born.bornPos = node.center_pos;
		// The facing is the node's own yaw plus its unit yaw; the same rule is used by every spawn
		// method below.
		born.bornDir = new Vector3(0, node.fAngleY + node.fUnitAngleY, 0);
		born.linkNode = node;
		// The box id is included in the unit name, so boxes that share a model still get distinct
		// names.
		born.strName = string.Format("box::{0}::{1}", item.strModel, box_id);
		born.strModelName = item.strModel;
		born.iRealId = ++MECHANSIAM_ID;
		born.iBaseId = box_id;

		// The trigger is attached before the born request is queued, so the node already carries
		// its ChestsTrigger when the asset manager receives the unit.
		node.Trigger = new ChestsTrigger(item, had_trigger);

		// first_born chooses between the first-born queue and the actor queue; LoadRune and
		// LoadTrap always use the first-born queue.
		if (first_born)
		{
			Control.assetManager.SetFirstBornAsset(born);
		}
		else
		{ 
			Control.assetManager.SetActorBornAsset(born);
		}
	}
	
	public static void LoadRune(int rune_id, NavNode node)
	{
		if (!allRune.ContainsKey(rune_id))
			return;
		Rune item = allRune[rune_id];

		MilitaryBornSync born = new MilitaryBornSync();
		born.bigType = EUnitType.ECollection;
		born.bornPos = node.center_pos;
		born.bornDir = new Vector3(0, node.fAngleY + node.fUnitAngleY, 0);
		born.smallType = (int)ECollectionType.ERune;
		born.linkNode = node;
		born.strName = string.Format("rune::{0}", item.strModel);
		born.strModelName = item.strModel;
		born.iRealId = ++MECHANSIAM_ID;
		born.iBaseId = rune_id;
		// The trigger is set through born.linkNode, which was assigned the node just above.
		born.linkNode.Trigger = new RuneTrigger(item);

		Control.assetManager.SetFirstBornAsset(born);
	}
	
	public static void LoadTrap(int trap_id, NavNode node)
	{
		if (!allTrap.ContainsKey(trap_id))
			return;
		Trap item = allTrap[trap_id];

		MilitaryBornSync born = new MilitaryBornSync();
		born.bigType = EUnitType.ECollection;
		born.smallType = (int)ECollectionType.ETrap;
		born.bornPos = node.center_pos;
		born.bornDir = new Vector3(0, node.fAngleY + node.fUnitAngleY, 0);
		born.linkNode = node;
		born.strName = string.Format("trap::{0}", item.strModel);
		born.strModelName = item.strModel;
		born.iCamp = (short)item.bCamp;
		born.iRealId = ++MECHANSIAM_ID;
		born.iBaseId = trap_id;
		born.skills = item.skills;
		born.strAiScript = item.strAi;
		born.linkNode.Trigger = new TrapTrigger(item);

		// Each trap skill's visuals are requested before the trap is spawned and are tagged with
		// EFreeScene as their release opportunity.
		if (born.skills != null)
		{
			for (int i = 0; i < born.skills.Length; i++)
			{
				Control.skillManager.LoadSkillVisual(born.skills[i], EAssetReleaseOpportunity.EFreeScene);
			}
		}

		Control.assetManager.SetFirstBornAsset(born);
	}

	public static void LoadNpc(int npc_id, NavNode node)
	{
		if (!allNpc.ContainsKey(npc_id))
			return;
		Npc item = allNpc[npc_id];

		// NPCs have no dedicated spawn code: they go through BuildTrigger with an OpenUITrigger
		// built from the menu byte, at scale 1.
		BuildTrigger(node, item.strModel, new OpenUITrigger(item.menu), ECollectionType.ENpc, 1f);
	}

	public static void BuildTrigger(NavNode node, string model, ITrigger trigger, ECollectionType collectionType, float scale = 1, bool first_born = true)
	{
		MilitaryBornSync born = new MilitaryBornSync();
		born.bigType = EUnitType.ECollection;
		born.smallType = (int)collectionType;
		born.bornPos = node.center_pos;
		born.bornDir = new Vector3(0, node.fAngleY + node.fUnitAngleY, 0);
		born.fSize = scale;
		born.linkNode = node;
		// The default name combines the trigger's ToString with the model; travel units override
		// it with a fixed localized name.
		born.strName = string.Format("{0}::{1}", trigger.ToString(), model);
		if (collectionType == ECollectionType.ETravel)
		{
			born.strName = S._("传送门");
		}
		born.strModelName = model;
		// Generic triggers draw from COLLECTION_ID, unlike boxes, runes and traps, which use
		// MECHANSIAM_ID. The model is also copied onto the trigger itself.
		born.iRealId = ++COLLECTION_ID;
		born.linkNode.Trigger = trigger;
		trigger.strModel = model;
		if (first_born)
		{
			Control.assetManager.SetFirstBornAsset(born);
		}
		else
		{
			Control.assetManager.SetActorBornAsset(born);
		}
	}


	#region 章节数据加载

	public void LoadAllChapterFromDat(bool hadrecord)
	{
		//关卡怪物数据
		LoadLayerMonsterFromDat();

		//加载密室怪物分布数据
		LoadLayerBoxFromDat();

		//加载掉落金币数据
		LoadGoldMonsterFromDat();

		//加载符文数据
		LoadAllRuneFromDat();

		//加载Npc数据
		LoadAllNpcFromDat();

		//陷阱数据
		LoadAllTrapFromDat();

		LoadAllDungeonFromDat();

		LoadAllDungeonBossFromDat();

		LoadAllTreasureChestsFromDat();

		LoadSceneModuleFromData();

		LoadGuideLayerDetailsFromData();

		//装备掉落
		Dictionary<long, Dictionary<byte, List<ChapterEquipment>>> output_equipment = new Dictionary<long, Dictionary<byte, List<ChapterEquipment>>>();
		//桃冠出现数据
		Dictionary<long, List<DistriRange>> taoguan_data = new Dictionary<long, List<DistriRange>>();
		//附魔出现数据
		Dictionary<long, List<DistriRange>> fumo_data = new Dictionary<long, List<DistriRange>>();
		Dictionary<long, List<DistriRange>> fumomosi_data = new Dictionary<long, List<DistriRange>>();
		//符文出现数据
		Dictionary<long, List<DistriRange>> fuwen_data = new Dictionary<long, List<DistriRange>>();
		//仙镜出现数据
		Dictionary<long, List<DistriRange>> xianjing_data = new Dictionary<long, List<DistriRange>>();
		//地牢
		Dictionary<long, List<DistriRange>> dilao_data = new Dictionary<long, List<DistriRange>>();

		//铜币掉落概率
		Dictionary<long, ChapterDrop> drop_data = new Dictionary<long, ChapterDrop>();
		//金币数量分布
		Dictionary<long, DistriRange> gold_data = new Dictionary<long, DistriRange>();

		LoadChapterOutEquipmentFromDat(ref output_equipment);
		LoadDistriRangeFromDat("ti_pianzhang_taoguan.dat", ref taoguan_data);
		LoadEnchantDistriRangeFromDat("ti_pianzhang_fumo.dat", ref fumo_data, ref fumomosi_data);
		LoadDistriRangeFromDat("ti_pianzhang_fuwen.dat", ref fuwen_data);
		LoadDistriRangeFromDat("ti_pianzhang_xianjing.dat", ref xianjing_data);
		LoadDistriRangeFromDat("ti_pianzhang_dilao.dat", ref dilao_data);
		LoadChapterDropFromDat(ref drop_data);
		LoadGoldDisFromDat(ref gold_data);

		// Each record starts with the chapter id (int) and the mode (byte); Chapter.Init reads the
		// rest of the record from the same stream.
		FileIO f = new FileIO("ti_pianzhang.dat", true);
		if (f.CheckFile())
		{
			try
			{
				int count = f.GetShort();
				Debuger.Log("ti_pianzhang = " + count);

				for (int i = 0; i < count; i++)
				{
					Chapter item = new Chapter();
					item.iChapterID = f.GetInt();
					item.State = EChapterState.EClose;
					item.iMode = f.GetByte();
					// The mode occupies the low 32 bits. Because it comes from a byte, the key is
					// never ambiguous with the shifted id.
					item.iRefId = ((long)item.iChapterID << 32) + item.iMode;

					item.Init(
						f, 
						taoguan_data, 
						fuwen_data, fumo_data, fumomosi_data, 
						drop_data,
						xianjing_data,
						gold_data,
                        dilao_data
					);
                    item.InitOutputEquipment(output_equipment);
					// Display names assume ten layers per chapter. For example, chapter 103 gives
					// (3 - 1) * 10 + 1 = layer 21, and the award name shows layer 30, or 31 when
					// the chapter has a dungeon boss.
					item.strName = string.Format(S._("地宫{0}层"), (item.iChapterID % 100 - 1) * 10 + 1);
					item.strAwardName = string.Format(S._("地宫{0}层"), (item.iChapterID % 100 - 1) * 10 + (item.iDungeonBoss > 0 ? 11 : 10));
					// Add throws on a duplicate refid; the catch below then stops reading, and the
					// linking pass is skipped.
					allChapter.Add(item.iRefId, item);
					if (item.existAward)
					{
						// The first chapter in file order that has an award becomes the mode's
						// award chapter; a saved record can replace it later.
						if (!currAwardChapter.ContainsKey(item.iMode))
							currAwardChapter.Add(item.iMode, item);
					}
				}

				//构成章节的有序队列
				foreach (Chapter item in allChapter.Values)
				{
					// The successor is the next chapter id in the same mode, for example 103 mode
					// 0 links to 104 mode 0; a gap in ids ends the chain.
					long ref_id = ((long)(item.iChapterID + 1) << 32) + item.iMode;
					if (allChapter.ContainsKey(ref_id))
					{
						item.nextChapter = allChapter[ref_id];
					}
				}
			}
			catch (System.Exception e)
			{
				Debuger.Log(e.ToString());
			}
			f.Close();
		}

		Dictionary<long, ChapterState> state = new Dictionary<long, ChapterState>();
		if (hadrecord == true)
		{
			LoadChapterState(ref state);
			LoadCurrAwardChapter();

			// Saved states override the EClose default. FastChapter ends on whichever saved entry
			// the loop visits last.
			foreach (KeyValuePair<long, ChapterState> item in state)
			{
				if (allChapter.ContainsKey(item.Key))
				{
					allChapter[item.Key].State = item.Value.state;
					allChapter[item.Key].hadGetAward = item.Value.hadGetAward;
					FastChapter = allChapter[item.Key];
				}
			}

			// The guide list is stored as ids joined by '|', the format SaveChapterState writes.
			string seq_guide_layer = UnityEngine.PlayerPrefs.GetString(RecordId.LAYER_GUIDE_STATE);
			if (seq_guide_layer != null && seq_guide_layer != string.Empty)
			{ 
				string[] guides = seq_guide_layer.Split('|');
				if (guides != null)
				{
					foreach (string str in guides)
					{
						try
						{
							hadGuideLayer.Add(int.Parse(str));
						}
						catch (UnityEngine.UnityException)
						{

						}
					}
				}
			}
		}

		// The temporary distribution maps are emptied once every chapter has been initialized from
		// them; the manager keeps no reference to them.
		taoguan_data.Clear();
		fuwen_data.Clear();
		fumo_data.Clear();
		fumomosi_data.Clear();
		xianjing_data.Clear();
		dilao_data.Clear();
		drop_data.Clear();
		gold_data.Clear();
		output_equipment.Clear();
	}

	/// <summary>
	/// 获得指定id章节的状态
	/// </summary>
	public static EChapterState GetChapterState(int id)
	{
		// Matches on iChapterID alone across all modes and returns the first match found; an
		// unknown id reports EClose.
		foreach (Chapter item in allChapter.Values)
		{
			if (item.iChapterID == id)
			{
				return item.State;
			}
		}

		return EChapterState.EClose;
	}

	/// <summary>
	/// 保存章节状态
	/// </summary>
	public static void SaveChapterState()
	{
		// Closed chapters are not saved, so LoadChapterState restores only opened or finished ones
		// and leaves the rest at EClose.
		string str_state = string.Empty;
		foreach (Chapter item in allChapter.Values)
		{
			if (item.State == EChapterState.EClose)
			{
				continue;
			}
			if (str_state != string.Empty)
			{
				str_state = str_state + "|";
			}
			// Each entry is "refid,state,award"; for example, a chapter with refid 433791696897,
			// state value 2 and its award taken is written as "433791696897,2,1".
			str_state = string.Format("{0}{1}",
				str_state,
				string.Format("{0},{1},{2}",
					item.iRefId,
					(int)item.State,
					item.hadGetAward == true ? 1 : 0
				)
			);
		}

		UnityEngine.PlayerPrefs.SetString(RecordId.CHAPTER_STATE, str_state);


		str_state = string.Empty;
		// Award pointers are saved as "mode,refid" pairs joined by '|'.
		foreach (KeyValuePair<int, Chapter> item in currAwardChapter)
		{
			if (str_state != string.Empty)
			{
				str_state = str_state + "|";
			}
			str_state = string.Format("{0}{1}",
				str_state,
				string.Format("{0},{1}",
					item.Key,
					item.Value.iRefId
				)
			);
		}
		UnityEngine.PlayerPrefs.SetString(RecordId.AWARD_CHAPTER_STATE, str_state);

		// The guide list is written only when it is non-empty, so an empty list leaves the
		// previously stored value in place.
		if (hadGuideLayer.Count > 0)
		{
			str_state = string.Empty;
			foreach (int item in hadGuideLayer)
			{
				if (str_state != string.Empty)
				{
					str_state = str_state + "|";
				}
				str_state += item;
			}
			UnityEngine.PlayerPrefs.SetString(RecordId.LAYER_GUIDE_STATE, str_state);
		}
	}

	/// <summary>
	/// 修改当前章节状态
	/// </summary>
	public void ModifyChapterState(long refid, EChapterState state)
	{
		if (allChapter.ContainsKey(refid))
		{
			// Finishing counts only once per chapter: a chapter already in EFinish is left alone,
			// and iFinishChapterCount does not grow again.
			if (state == EChapterState.EFinish)
			{
				if (allChapter[refid].State != EChapterState.EFinish)
				{
					allChapter[refid].State = state;
					iFinishChapterCount++;
					if (allChapter[refid].nextChapter != null)
					{
						// Only a closed successor is opened, and FastChapter moves to the finished
						// chapter only in that case.
						if (allChapter[refid].nextChapter.State == EChapterState.EClose)
						{
							allChapter[refid].nextChapter.State = EChapterState.EOpen;
							FastChapter = allChapter[refid];
						}
					}
					else
					{  //没有下一章节时开启下一模式的首个篇章
						// At the end of a mode's chain, chapter 101 of the next mode is opened;
						// for example, finishing the last chapter of mode 0 looks up key (101 <<
						// 32) + 1.
						refid = ((long)101 << 32) + (allChapter[refid].iMode + 1);
						if (allChapter.ContainsKey(refid))
						{
							if (allChapter[refid].State == EChapterState.EClose)
								allChapter[refid].State = EChapterState.EOpen;
                        }
                    }
				}
			}
			else if (state == EChapterState.EOpen)
			{
				// Opening a chapter always sets FastChapter, even if the chapter was already open.
				// States other than EFinish and EOpen are ignored.
				allChapter[refid].State = state;
				FastChapter = allChapter[refid];
			}
		}
	}

	/// <summary>
	/// 获得当前可领奖章节
	/// </summary>
	public static Chapter GetCurrAwardChapter(int mode)
	{
		if (currAwardChapter.ContainsKey(mode))
		{
			return currAwardChapter[mode];
		}

		return null;
	}

	/// <summary>
	/// 处理领取篇操作
	/// </summary>
	public static void GetCurrChapterAward(int mode)
	{
		if (currAwardChapter.ContainsKey(mode))
		{
			// After the award is handled, the pointer walks down nextChapter until it finds a
			// chapter with existAward. If none exists, the pointer stays on the chapter just
			// claimed.
			currAwardChapter[mode].HandleGetAward();
			
			//有效的丢失了 需要循环查找最近的有效篇章
			Chapter next_chapter = currAwardChapter[mode].nextChapter;
			while (next_chapter != null)
			{
				if (next_chapter.existAward == true)
				{
					currAwardChapter[mode] = next_chapter;
					break;
				}
				next_chapter = next_chapter.nextChapter;
			}
		}
	}

	//读取已经获得奖励章节
	private void LoadCurrAwardChapter()
	{
		// Saved pairs override the per-mode pick made while loading chapters. Refids that no
		// longer exist are skipped. A malformed pair throws out of this method and out of
		// LoadAllChapterFromDat.
		string str_state = UnityEngine.PlayerPrefs.GetString(RecordId.AWARD_CHAPTER_STATE);
		if (str_state == null || str_state == string.Empty)
			return;

		string[] mode_state = str_state.Split('|');
		if (mode_state == null)
			return;

		string[] arr = null;
		int mode = 0;
		long refid = 0;
		for (int i = 0; i < mode_state.Length; i++)
		{
			arr = mode_state[i].Split(',');
			mode = int.Parse(arr[0]);
			refid = long.Parse(arr[1]);
			if (!allChapter.ContainsKey(refid))
				continue;
			if (!currAwardChapter.ContainsKey(mode))
				currAwardChapter.Add(mode, allChapter[refid]);
			else
				currAwardChapter[mode] = allChapter[refid];
		}
	}

	public static void InitReliveConsume(string consume)
	{
		// "-1" marks a missing cost table. Each entry is "time,value", and entries are appended to
		// the list, never replacing earlier ones.
		if (consume == null || consume == "-1")
			return;
		string[] str_time_consumes = consume.Split('|');
		if (str_time_consumes == null || str_time_consumes.Length < 1)
			return;
		string[] arr = null;
		for (int i = 0; i < str_time_consumes.Length; i++)
		{
			arr = str_time_consumes[i].Split(',');
			ReliveConsum item;
			item = new ReliveConsum();
			item.iTime = int.Parse(arr[0]);
			item.iValue = int.Parse(arr[1]);
			reliveConsumeList.Add(item);
		}
	}

	public static int GetReliveConsume()
	{
		int min_time = 0;
		int min_value = 0;
		// Picks the step with the largest iTime that is not above the current revive count. For
		// example, steps (1,10), (3,30) and (5,50) with 4 revives give 30. Because min_time starts
		// at 0, a step with iTime 0 is never chosen, and the cost with no matching step is 0.
		for (int i = 0; i < reliveConsumeList.Count; i++)
		{
			if (reliveConsumeList[i].iTime <= iCurrReliveTime)
			{
				if (min_time < reliveConsumeList[i].iTime)
				{
					min_time = reliveConsumeList[i].iTime;
					min_value = reliveConsumeList[i].iValue;
				}
			}
		}
		return min_value;
	}

	private void LoadChapterState(ref Dictionary<long, ChapterState> state)
	{

		string str_state = UnityEngine.PlayerPrefs.GetString(RecordId.CHAPTER_STATE);
		if (str_state == null || str_state == string.Empty)
			return;

		string[] all_state = str_state.Split('|');
		if (all_state == null)
			return;

		string[] arr = null;
		for (int i = 0; i < all_state.Length; i++)
		{
			arr = all_state[i].Split(',');
			ChapterState cs = new ChapterState();
			cs.refid = long.Parse(arr[0]);
			// Each entry is parsed back from "refid,state,award". Finished entries are counted
			// into iFinishChapterCount, and a duplicate refid throws from Add.
			cs.state = (EChapterState)int.Parse(arr[1]);
			cs.hadGetAward = int.Parse(arr[2]) == 1;
			if (cs.state == EChapterState.EFinish)
				iFinishChapterCount++;
			state.Add(cs.refid, cs);
		}

	}

	public void LoadSetupInfo()
	{
		FileIO f = new FileIO("ti_peizhi.dat", true);
		if (f.CheckFile())
		{
			try
			{
				int count = f.GetShort();
				Debuger.Log("ti_peizhi count = " + count);
				// Every row overwrites the same static fields, so the last row read wins. The
				// fields must be read in exactly this order because the stream is sequential.
				for (int i = 0; i < count; i++)
				{
					enchant_table_model = Resource.GetResourceName(f.GetInt());
					overgild_table_model = Resource.GetResourceName(f.GetInt());
					gold_model = Resource.GetResourceName(f.GetInt());
					ceramics_model = Resource.GetResourceName(f.GetInt());
					enchant_model = Resource.GetResourceName(f.GetInt());
					travel_model = Resource.GetResourceName(f.GetInt());
					dungeon_trigger_model = Resource.GetResourceName(f.GetInt());
					PropsManager.InitConfig(f.GetString());
					InventoryGUI.InitConfig(f.GetString());
					InitReliveConsume(f.GetString());
					PropsManager.InitUnlockPackageConsume(f.GetString());
					InventoryGUI.InitUnlockPackageConsume(f.GetString());
					Control.InitMusic = Resource.GetResourceName(f.GetInt());
					PropsManager.InitDefaultEquipProp(f.GetString());
					MainGUI.AdAwardDiamond = f.GetString();
					EquipStoreGUI.REFRESH_TIME = f.GetInt();
					EquipStoreGUI.REFRESH_DIAMOND = f.GetInt();
				}
			}
			catch (System.Exception e)
			{
				Debuger.Log(e.ToString());
			}
		}
		// Close is called even when CheckFile fails.
		f.Close();
	}

	private void LoadGoldDisFromDat(ref Dictionary<long, DistriRange> gold_data)
	{
		FileIO f = new FileIO("ti_pianzhang_jinbi.dat", true);
		if (f.CheckFile())
		{
			try
			{
				int count = f.GetShort();
				Debuger.Log("ti_pianzhang_jinbi = " + count);
				int key1, key2;
				long key;
				for (int i = 0; i < count; i++)
				{
					key1 = f.GetInt();
					key2 = f.GetByte();
					key = ((long)key1 << 32) + key2;
					// Each row holds "min,max"; a row that is missing either number fails inside
					// the inner try and is skipped, and a later row with the same key replaces an
					// earlier one.
					string[] arr = f.GetString().Split(',');
					if (arr == null || arr.Length < 1)
						continue;

					try
					{
						DistriRange dis = new DistriRange();
						dis.iMin = int.Parse(arr[0]);
						dis.iMax = int.Parse(arr[1]);

						if (!gold_data.ContainsKey(key))
							gold_data.Add(key, dis);
						else gold_data[key] = dis;
					}
					catch (System.Exception)
					{

					}
				}
			}
			catch (System.Exception e)
			{
				Debuger.Log(e.ToString());
			}
			f.Close();
		}
	}

	private void LoadAllTrapFromDat()
	{
		// Record layout: id, model resource id, camp, skill string, AI script. A duplicate id
		// throws and stops the remaining rows from loading.
		allTrap.Clear();
		FileIO f = new FileIO("ti_xianjing.dat", true);
		if (f.CheckFile())
		{
			try
			{
				int count = f.GetShort();
				Debuger.Log("ti_xianjing.dat = " + string.Format("{0} ", count));
				for (int i = 0; i < count; i++)
				{
					Trap item = new Trap();
					item.iId = f.GetInt();
					item.strModel = Resource.GetResourceName(f.GetInt());
					item.bCamp = f.GetInt();
					item.SetSkill(f.GetString());
					item.strAi = f.GetString();
					allTrap.Add(item.iId, item);
				}
			}
			catch (System.Exception e)
			{
				Debuger.Log(e.ToString());
			}
			f.Close();
		}
	}

	private void LoadAllRuneFromDat()
	{
		allRune.Clear();
		FileIO f = new FileIO("ti_fuwen.dat", true);
		if (f.CheckFile())
		{
			try
			{
				int count = f.GetShort();
				Debuger.Log("ti_fuwen.dat = " + string.Format("{0} ", count));
				for (int i = 0; i < count; i++)
				{
					Rune item = new Rune();
					item.iId = f.GetInt();
					int box_id = f.GetInt();
					item.strModel = Resource.GetResourceName(f.GetInt());
					item.strBgIcon = Resource.GetResourceName(f.GetInt());
					item.strIcon = Resource.GetResourceName(f.GetInt());
					// Attribute list format is "type,value|type,value". Pairs with fewer than two
					// fields, or with values that do not parse, are dropped.
					string[] arr = f.GetString().Split('|');
					if (arr == null || arr.Length < 1)
						continue;
					string[] detail = null;
					List<EnumAttrType> attr_type = new List<EnumAttrType>();
					List<int> attr_value = new List<int>();
					for (int j = 0; j < arr.Length; j++)
					{
						if (arr[j] == null)
							continue;
						detail = arr[j].Split(',');
						if(detail == null || detail.Length < 2)
							continue;
						try
						{
							attr_type.Add((EnumAttrType)int.Parse(detail[0]));
							attr_value.Add(int.Parse(detail[1]));
						}
						catch (System.Exception)
						{

						}
					}
					// Both arrays are built from the parsed pairs and indexed together by
					// CalcRuneAffectAttr.
					item.affactAttr = attr_type.ToArray();
					item.affactValue = attr_value.ToArray();

					allRune.Add(item.iId, item);
				}
			}
			catch (System.Exception e)
			{
				Debuger.Log(e.ToString());
			}
			f.Close();
		}
	}

	private void LoadAllNpcFromDat()
	{
		allNpc.Clear();
		FileIO f = new FileIO("ti_npc.dat", true);
		if (f.CheckFile())
		{
			try
			{
				int count = f.GetShort();
				Debuger.Log("ti_npc.dat = " + string.Format("{0} ", count));
				for (int i = 0; i < count; i++)
				{
					Npc item = new Npc();
					item.iId = f.GetInt();
					item.strName = f.GetString();
					item.strModel = Resource.GetResourceName(f.GetInt());
					// The menu byte is what LoadNpc passes to OpenUITrigger.
					item.menu = f.GetByte();
					
					
					allNpc.Add(item.iId, item);
				}
			}
			catch (System.Exception e)
			{
				Debuger.Log(e.ToString());
			}
			f.Close();
		}
	}

	private void LoadAllDungeonBossFromDat()
	{
		allDungeonBoss.Clear();
		FileIO f = new FileIO("ti_boss.dat", true);
		if (f.CheckFile())
		{
			try
			{
				int count = f.GetShort();
				Debuger.Log("ti_boss.dat = " + string.Format("{0} ", count));

				for (int i = 0; i < count; i++)
				{
					DungeonBoss item = new DungeonBoss();
					item.iId = f.GetInt();
					item.iMonster = f.GetInt();
					item.iLayoutId = f.GetInt();

					// Chest list format is "boxId,count|..." and becomes two parallel arrays of
					// ids and counts.
					string[] chest_item_arr = f.GetString().Split('|');
					string[] chest_item_detail = null;
					List<int> item_chest_id = new List<int>();
					List<int> item_chest_number = new List<int>();
					if (chest_item_arr != null && chest_item_arr.Length >= 1)
					{
						for (int j = 0; j < chest_item_arr.Length; j++)
						{
							if (chest_item_arr[j] == null)
								continue;
							chest_item_detail = chest_item_arr[j].Split(',');
							if (chest_item_detail == null || chest_item_detail.Length < 2)
								continue;
							try
							{
								item_chest_id.Add(int.Parse(chest_item_detail[0]));
								item_chest_number.Add(int.Parse(chest_item_detail[1]));
							}
							catch (System.Exception)
							{
							}
						}
						item.treasureChestsIds = item_chest_id.ToArray();
						item.treasureChestsNumbers = item_chest_number.ToArray();
					}

					// The ceramics count is followed by a '|' list of ids. item_chest_number is
					// reused for that list; clearing it is harmless because ToArray already copied
					// the chest counts.
					item.iCeramicsCount = f.GetInt();
					chest_item_arr = f.GetString().Split('|');
					if (chest_item_arr != null && chest_item_arr.Length > 0)
					{
						item_chest_number.Clear();
						for (int j = 0; j < chest_item_arr.Length; j++)
						{
							if (chest_item_arr[j] == null)
								continue;
							try
							{
								item_chest_number.Add(int.Parse(chest_item_arr[j]));
							}
							catch (System.Exception)
							{
							}
						}
					}
					item.iCeramicsProps = item_chest_number.ToArray();
					allDungeonBoss.Add(item.iId, item);
				}
			}
			catch (System.Exception e)
			{
				Debuger.Log(e.ToString());
			}
			f.Close();
		}
	}

	private void LoadAllDungeonFromDat()
	{
		allDungeon.Clear();
		FileIO f = new FileIO("ti_dilao.dat", true);
		if (f.CheckFile())
		{
			try
			{
				int count = f.GetShort();
				Debuger.Log("ti_dilao.dat = " + string.Format("{0} ", count));

				for (int i = 0; i < count; i++)
				{
					Dungeon item = new Dungeon();
					item.iId = f.GetInt();

					// Dungeon rows have the same layout as boss rows, minus the monster and layout
					// ids.
					string[] chest_item_arr = f.GetString().Split('|');
					string[] chest_item_detail = null;
					List<int> item_chest_id = new List<int>();
					List<int> item_chest_number = new List<int>();
					if (chest_item_arr != null && chest_item_arr.Length >= 1)
					{
						for (int j = 0; j < chest_item_arr.Length; j++)
						{
							if (chest_item_arr[j] == null)
								continue;
							chest_item_detail = chest_item_arr[j].Split(',');
							if (chest_item_detail == null || chest_item_detail.Length < 2)
								continue;
							try
							{
								item_chest_id.Add(int.Parse(chest_item_detail[0]));
								item_chest_number.Add(int.Parse(chest_item_detail[1]));
							}
							catch (System.Exception)
							{
							}
						}
						item.treasureChestsIds = item_chest_id.ToArray();
						item.treasureChestsNumbers = item_chest_number.ToArray();
					}

					item.iCeramicsCount = f.GetInt();
					chest_item_arr = f.GetString().Split('|');
					if (chest_item_arr != null && chest_item_arr.Length > 0)
					{
						item_chest_number.Clear();
						for (int j = 0; j < chest_item_arr.Length; j++)
						{
							if (chest_item_arr[j] == null)
								continue;
							try
							{
								item_chest_number.Add(int.Parse(chest_item_arr[j]));
							}
							catch (System.Exception)
							{
							}
						}
					}
					item.iCeramicsProps = item_chest_number.ToArray();
					allDungeon.Add(item.iId, item);
				}
			}
			catch (System.Exception e)
			{
				Debuger.Log(e.ToString());
			}
			f.Close();
		}

	}

	private void LoadAllTreasureChestsFromDat()
	{
		allTreasureChests.Clear();
		FileIO f = new FileIO( "ti_xiangzi.dat", true);
		if (f.CheckFile())
		{
			try
			{
				int count = f.GetShort();
				Debuger.Log("ti_xiangzi.dat = " + string.Format("{0} ", count));

				for (int i = 0; i < count; i++)
				{
					TreasureChests item = new TreasureChests();
					item.iId = f.GetInt();
					item.strModel = Resource.GetResourceName(f.GetInt());
					item.iStartTime = f.GetInt();
					// After the model come the start time, the consume type as a byte, and the
					// consume value; InitOutput parses the final string.
					item.Type = (EComsumeType)f.GetByte();
					item.iComsumeValue = f.GetInt();
					item.InitOutput(f.GetString());
					allTreasureChests.Add(item.iId, item);
				}
			}
			catch (System.Exception e)
			{
				Debuger.Log(e.ToString());
			}
			f.Close();
		}
	}

	private void LoadChapterOutEquipmentFromDat(ref Dictionary<long, Dictionary<byte, List<ChapterEquipment>>> output_equipment)
	{
		FileIO f = new FileIO("ti_pianzhang_zhuangbei.dat", true);
		if (f.CheckFile())
		{
			try
			{
				int count = f.GetShort();
				Debuger.Log("ti_pianzhang_zhuangbei.dat = " + string.Format("{0} ", count));
				int key1, key2;
				long key;
				for (int i = 0; i < count; i++)
				{
					key1 = f.GetInt();
					key2 = f.GetByte();
					key = ((long)key1 << 32) + key2;

					ChapterEquipment item = new ChapterEquipment();
					item.iPropId = f.GetInt();
					item.bQuality = f.GetByte();
					item.iMinLayer = f.GetInt();
					item.iMinOutput = f.GetInt();
					item.iMaxOutput = f.GetInt();


					// Rows are grouped first by chapter key and then by quality byte, so several
					// items can share a quality within one chapter.
					if (!output_equipment.ContainsKey(key))
					{
						output_equipment.Add(key, new Dictionary<byte, List<ChapterEquipment>>());
					}
					Dictionary<byte, List<ChapterEquipment>> cache_data = output_equipment[key];
					if (!cache_data.ContainsKey(item.bQuality))
						cache_data.Add(item.bQuality, new List<ChapterEquipment>());
					cache_data[item.bQuality].Add(item);
				}
			}
			catch (System.Exception e)
			{
				Debuger.Log(e.ToString());
			}
			f.Close();
		}
	}

	//读取附魔
	private void LoadEnchantDistriRangeFromDat(string file_name, ref Dictionary<long, List<DistriRange>> pick_data, ref Dictionary<long, List<DistriRange>> drop_data)
	{
		FileIO f = new FileIO(file_name, true);
		if (f.CheckFile())
		{
			try
			{
				int count = f.GetShort();
				Debuger.Log(file_name + " = " + string.Format("{0} ", count));
				int key1, key2;
				long key;
				for (int i = 0; i < count; i++)
				{
					key1 = f.GetInt();
					key2 = f.GetByte();
					key = ((long)key1 << 32) + key2;
					// Each row carries two strings: the first goes to pick_data and the second to
					// drop_data, both under the same key. A repeated key replaces both.
					if (!pick_data.ContainsKey(key))
					{
						pick_data.Add(key, InitDistriRangeList(f.GetString()));
						drop_data.Add(key, InitDistriRangeList(f.GetString()));
					}
					else
					{
						pick_data[key] = InitDistriRangeList(f.GetString());
						drop_data[key] = InitDistriRangeList(f.GetString());
					}
				}
			}
			catch (System.Exception e)
			{
				Debuger.Log(e.ToString());
			}
			f.Close();
		}
	}

	private void LoadGuideLayerDetailsFromData()
	{
		allGuideLayerDetails.Clear();
		FileIO f = new FileIO( "ti_xinshou_fuben.dat", true);
		if (f.CheckFile())
		{
			try
			{
				int count = f.GetShort();
				Debuger.Log("ti_xinshou_fuben = " + count);

				for (int i = 0; i < count; i++)
				{
					GuideLayerDetails item = new GuideLayerDetails();
					item.iLayerId = f.GetInt();
					item.iLayoutId = f.GetInt();
					// Positions are parsed from strings by ScenePos. The monster, ceramics and box
					// lists are read in a fixed order that matches the file.
					item.bornPos = new ScenePos(f.GetString());
					item.InitMonsterList(f.GetString());
					item.InitCeramicsList(f.GetString());
					item.InitBoxList(f.GetString());
					item.gildTablePos = new ScenePos(f.GetString());
					item.enchantTablePos = new ScenePos(f.GetString());
					item.iDungeonId = f.GetInt();
					item.iLinkGuideId = f.GetInt();
					allGuideLayerDetails.Add(item.iLayerId, item);
				}
			}
			catch (System.Exception e)
			{
				Debuger.Log(e.ToString());
			}
			f.Close();
		}
		// Module 100000, when present, is published to SceneLayout.dungeonModulePos here as well
		// as after the module table loads.
		if (allSceneModule.ContainsKey(100000))
		{
			SceneLayout.dungeonModulePos = allSceneModule[100000];
		}
	}

	private void LoadSceneModuleFromData()
	{
		allSceneModule.Clear();
		FileIO f = new FileIO("ti_scene_mokuai.dat", true);
		if (f.CheckFile())
		{
			try
			{
				int count = f.GetShort();
				Debuger.Log("ti_scene_mokuai = " + count);
				for (int i = 0; i < count; i++)
				{
					ModulePos item = new ModulePos(f);
					// A repeated module id replaces the earlier entry instead of throwing.
					if (!allSceneModule.ContainsKey(item.iId))
						allSceneModule.Add(item.iId, item);
					else allSceneModule[item.iId] = item;
				}
			}
			catch (System.Exception e)
			{
				Debuger.Log(e.ToString());
			}
			f.Close();
		}
		if (allSceneModule.ContainsKey(100000))
		{
			SceneLayout.dungeonModulePos = allSceneModule[100000];
		}
	}

	private void LoadLayerMonsterFromDat()
	{
		FileIO f = new FileIO("ti_scene_guaiwu.dat", true);
		if (f.CheckFile())
		{
			try
			{
				int count = f.GetShort();
				int key1, key2;
				long key;
				Debuger.Log("ti_scene_guaiwu = " + count);
				for (int i = 0; i < count; i++)
				{
					key1 = f.GetInt();
					key2 = f.GetByte();
					key = ((long)key1 << 32) + key2;
					List<DistriRange> monster_list = InitDistriRangeList(f.GetString());
					List<DistriRange> box_list = InitDistriRangeList(f.GetString());
					// A "-1" string makes InitDistriRangeList return null, which removes any
					// earlier entry for the key instead of storing null.
					if (monster_list != null)
						layerMonsterDis[key] = monster_list.ToArray();
					else
						layerMonsterDis.Remove(key);
					if (box_list != null)
						layerBoxMonsterDis[key] = box_list.ToArray();
					else
						layerBoxMonsterDis.Remove(key);
				}
			}

			catch (System.Exception e)
			{
				Debuger.Log(e.ToString());
			}
			f.Close();
		}
	}

	private void LoadLayerBoxFromDat()
	{
		FileIO f = new FileIO("ti_scene_xiangzi.dat", true);
		if (f.CheckFile())
		{
			try
			{
				int count = f.GetShort();
				int key1, total;
				int box_id = 0;
				long key;
				int box_type = 0;
				Debuger.Log("ti_scene_xiangzi.dat" + count);
				for (int i = 0; i < count; i++)
				{
					key1 = f.GetInt();
					// key1 packs group * 100 + box slot; for example, 1203 gives group 12 and
					// box_id 3, which is stored at slot index 2.
					total = key1 / 100;
					box_id = key1 - 100 * total;

                    // Slots outside 1..LAYER_COUNT are skipped, but the byte and string are still
                    // read so the stream stays aligned with the next row.
                    if (box_id - 1 >= Chapter.LAYER_COUNT || box_id < 1)
                    {
                        f.GetByte();
                        f.GetString();
                        continue;
                    }

					box_type = f.GetByte();
					key = ((long)total << 32) + box_type;
					if (!chapterBoxDis.ContainsKey(key))
					{
						chapterBoxDis.Add(key, new Dictionary<int, DistriRange[]>());
					}

					string str = f.GetString();
					List<DistriRange> range_list = InitDistriRangeList(str);
					if (range_list == null)
						continue;
					DistriRange[] range_arr = range_list.ToArray();

					Dictionary<int, DistriRange[]> cache_data = chapterBoxDis[key];
					for (int j = 0; j < range_arr.Length; j++)
					{
						if (!cache_data.ContainsKey(range_arr[j].iId))
							cache_data.Add(range_arr[j].iId, new DistriRange[Chapter.LAYER_COUNT]);
						// Each range lands in its range id's per-slot array at index box_id - 1,
						// so rows for different slots fill the same array.
						cache_data[range_arr[j].iId][box_id - 1] = range_arr[j];
					}
				}
			}

			catch (System.Exception e)
			{
				Debuger.Log(e.ToString());
			}
			f.Close();
		}
	}

	private void LoadGoldMonsterFromDat()
	{
		FileIO f = new FileIO("ti_scene_jinguai.dat", true);
		if (f.CheckFile())
		{
			try
			{
				int count = f.GetShort();
				Debuger.Log("ti_scene_jinguai = " + count);
				int key1 = 0;
				int key2 = 0;
				string[] arr, detail;
				long key;
				int dis_id = 0;
				for (int i = 0; i < count; i++)
				{
					key1 = f.GetInt();
					// key1 is a monster id, followed by entries of the form "layer,dis,dis|layer".
					// An entry with no distribution ids reuses dis_id from the previous parsed
					// entry, carried across rows and starting at 0. For example, "5,1,2|7" adds
					// the monster to (5,1), (5,2) and (7,2).
					arr = f.GetString().Split('|');
					if (arr == null || arr.Length < 1)
						continue;
					for (int j = 0; j < arr.Length; j++)
					{
						detail = arr[j].Split(',');
						if(detail == null || detail.Length < 1)
							continue;
						try
						{
							key2 = int.Parse(detail[0]);
							if (detail.Length < 2)
							{
								key = ((long)key2 << 32) + dis_id;
								if (!goldMonsterDis.ContainsKey(key))
								{
									goldMonsterDis.Add(key, new List<int>());
								}
								goldMonsterDis[key].Add(key1);
							}
							else
							{ 
								for (int k = 1; k < detail.Length; k++)
								{
									dis_id = int.Parse(detail[k]);
									key = ((long)key2 << 32) + dis_id;
									if (!goldMonsterDis.ContainsKey(key))
									{
										goldMonsterDis.Add(key, new List<int>());
									}
									goldMonsterDis[key].Add(key1);
								}
							}
						}
						catch (System.Exception)
						{
						}
					}
				}
			}
				
			catch (System.Exception e)
			{
				Debuger.Log(e.ToString());
			}
			f.Close();
		}
	}

	private void LoadChapterDropFromDat(ref Dictionary<long, ChapterDrop> data)
	{
		FileIO f = new FileIO("ti_pianzhang_diaoluo.dat", true);
		if (f.CheckFile())
		{
			try
			{
				int count = f.GetShort();
				Debuger.Log("ti_pianzhang_diaoluo = " + count);

				for (int i = 0; i < count; i++)
				{
					ChapterDrop item = new ChapterDrop();
					item.Init(f);
					// Drops are keyed by the record's own iRefId; a duplicate throws and stops the
					// remaining rows.
					data.Add(item.iRefId, item);
				}
			}
			catch (System.Exception e)
			{
				Debuger.Log(e.ToString());
			}
			f.Close();
		}
	}

	private void LoadDistriRangeFromDat(string file_name, ref Dictionary<long, List<DistriRange>> data)
	{
		FileIO f = new FileIO(file_name, true);
		if (f.CheckFile())
		{
			try
			{
				int count = f.GetShort();
				Debuger.Log(file_name + " = " + string.Format("{0} ", count));
				int key1, key2;
				long key;
				for (int i = 0; i < count; i++)
				{
					key1 = f.GetInt();
					key2 = f.GetByte();
					key = ((long)key1 << 32) + key2;
					// A later row with the same key overwrites the earlier one, and a "-1" string
					// stores null.
					if (!data.ContainsKey(key))
					{
						data.Add(key, InitDistriRangeList(f.GetString()));
					}
					else
					{
						data[key] = InitDistriRangeList(f.GetString());
					}
				}
			}
			catch (System.Exception e)
			{
				Debuger.Log(e.ToString());
			}
			f.Close();
		}
	}


	/// <summary>
	/// 构造分布范围列表
	/// </summary>
	private static List<DistriRange> InitDistriRangeList(string value)
	{
		// Format is "id,min,max|...". Null or "-1" gives null, while any other string gives a
		// list, which may be empty when no entry parses.
		if (value == null || value == "-1")
			return null;
		string[] arr = value.Split('|');
		if (arr == null || arr.Length < 1)
			return null;

		List<DistriRange> list = new List<DistriRange>();

		for (int i = 0; i < arr.Length; i++)
		{
			if (arr == null)
				continue;
			// An entry with fewer than three fields throws IndexOutOfRange inside the try and is
			// dropped.
			string[] detail = arr[i].Split(',');
			if (detail == null || detail.Length < 1)
				continue;
			try
			{
				DistriRange range = new DistriRange();
				range.iId = int.Parse(detail[0]);
				range.iMin = int.Parse(detail[1]);
				range.iMax = int.Parse(detail[2]);
				list.Add(range);
			}
			catch (System.Exception)
			{
			}
		}
		return list;
	}

	/// <summary>
	/// 启动章节
	/// </summary>
	public bool StartChapter(Chapter chater)
	{
		long time = Utils.GetSystemMillisecond();

		currChapter = chater;
		currChapter.Build();


		// The log shows the Build time in milliseconds, measured from the timestamp taken before
		// currChapter was set.
		Debuger.Log(string.Format("finish build chapter= {0} mode= {1} time= {2}", chater.iChapterID, chater.iMode, Utils.GetSystemMillisecond() - time));

		// Inside the dungeon scene, the first layer loads in place; otherwise the "fuben" scene is
		// entered. Either way the method returns true.
		if (PlayerManager.IsInFuben)
		{
			LoadNextDetails();
		}
		else
			Control.mySceneManager.LoginScene("fuben", 0);
		return true;
	}

	/// <summary>
	/// 启动章节
	/// </summary>
	public bool StartChapter(int id, int mode = 0)
	{
		// Builds the same composite key as the chapter table and returns false for an unknown id
		// and mode pair.
		long refid = ((long)id << 32) + mode;
		if (allChapter.ContainsKey(refid))
		{
			return StartChapter(allChapter[refid]);
		}

		return false;
	}

	/// <summary>
	/// 继续当前章节
	/// </summary>
	public bool ContinueLastChapter()
	{
		ContinueLayerDetails cld = Control.mySceneManager.LoadContinueLayerDetails();
		if (!allChapter.ContainsKey(cld.refid))
			return false;
		currChapter = allChapter[cld.refid];

		// The saved layer index is assigned after Build, so the stored position replaces whatever
		// Build set.
		currChapter.Build();

		currChapter.CurrLayerIndex = cld.iLayerIndex;

		Control.mySceneManager.LoginScene("fuben", 0);

		return true;
	}

	/// <summary>
	/// 进行下一层
	/// </summary>
	public bool GotoNextLayer()
	{
		Statistics.OnMission(2, string.Format("关卡:{0}", currChapter.CurrLayerDetails.iLayerId), string.Empty);
		// The index is advanced before ExistNextLayer is checked, and it stays advanced even when
		// no higher chapter exists.
		currChapter.CurrLayerIndex += 1;


		if (!currChapter.ExistNextLayer)
		{
			// The finished chapter's refid is recorded in TempRecord before the next chapter id in
			// the same mode is started.
			TempRecord.chapterState.Add(currChapter.iRefId);
			//不存在下一层,进入下一关卡
			if (!StartChapter(currChapter.iChapterID + 1, currChapter.iMode))
			{
				Debuger.LogError("同模式下不存在更高篇章");
				Control.guiManager.OpenGUI(new QuestionGUI(S._("敬请期待版本更新！"), new FinishFasterChapterQuestion(), true));
				return false;
			}
			return true;
		}

		LoadNextDetails();

		return true;
	}
	
	/// <summary>
	/// 读取下层细节
	/// </summary>
	private void LoadNextDetails()
	{
		// The continue point is saved and the loading screen opened before the current scene is
		// freed. The new layout then loads, and the player is placed at currSceneLayout's born
		// position, which is read after LoadSceneLayout.
		Control.playerManager.SaveContinueLayerDetails();
		Control.loadingGUI.Open();
		Control.mySceneManager.FreeScene(true);
		Control.mySceneManager.LoadSceneLayout(currChapter.CurrLayerDetails);
		Control.gameStatus = Control.STATUS_LOADING_DATA;
        PlayerManager.currPlayerPos.CurrPosition = MySceneManager.currSceneLayout.bornPos;
	}

    #endregion
}

#region 数据结构
/// <summary>
/// 物资概率
/// </summary>
public class ResourceDrop
{
	/// <summary>
	/// Plain data holder: a min/max range paired with a probability value, with no behaviour of its
	/// own.
	/// </summary>
	public int iMin;
	public int iMax;
	public int iProability;
}

#endregion
