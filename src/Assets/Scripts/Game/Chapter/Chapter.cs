/*
 * Holds one dungeon chapter's configuration and, on each Build, rolls a fresh run of its floors.
 * Init must run first: it reads the chapter's row field by field from a FileIO in a fixed order,
 * then picks this chapter's pools out of shared dictionaries keyed by iRefId. InitOutputEquipment
 * adds the equipment table the same way. Build turns every distribution into per-floor counts and
 * draws props, traps, monsters, boxes, drops and layouts from shrinking pools. It fills layer_data
 * with a store floor, ten normal floors and an optional boss floor. During play, CurrLayerIndex
 * selects a floor, and the getters draw layouts, drops and equipment from state that Build reset.
 */
using System;
using System.Collections.Generic;


public class Chapter
{
    /// <summary>
    /// Position of the store floor in layer_data; Build also stores it as that floor's iLayerIndex.
    /// </summary>
    public const int LAYER_INDEX_MYTERYSTORE = 0;
    /// <summary>
    /// The store sits at 0 and the normal floors at 1-10, so a boss entry lands at position 11 in
    /// layer_data, matching this value.
    /// </summary>
    public const int LAYER_INDEX_BOSS = 11;
    /// <summary>
    /// Fixed prop that Build puts into the ceramics of the second normal floor of chapter 101, mode
    /// 0, while the chapter is still Locked.
    /// </summary>
    public const int PROP_LAYER_1_3 = 1010003;
    public const string BOSS_OR_MYTERYSTORE_RES = "100005";

    public int iChapterID;
    public int iMode;
    public long iRefId;

    public Chapter nextChapter;

    public string strName;
    public string strAwardName;
    public EChapterState State;

    public string strAward;
    /// <summary>
    /// Set by InitLimitLayout only when the configured layout string parsed to at least one id.
    /// When it is false, LayoutId also passes each drawn id to the scene manager's RemoveLayoutId.
    /// </summary>
    public bool exist_limit_scenelayout;
    /// <summary>
    /// Layout ids this chapter may use; Build copies them into currSceneLayout, and LayoutId
    /// refills from them once that pool runs out.
    /// </summary>
    public List<int> limitSceneLayout;
    /// <summary>
    /// Shrinking pool that LayoutId draws from; each draw removes the chosen id.
    /// </summary>
    public List<int> currSceneLayout;
    public string strAdAward;
    /// <summary>
    /// Number of normal floors; every per-floor array that Build and ChapterDrop produce has this
    /// length and is indexed 0-9.
    /// </summary>
    public const int LAYER_COUNT = 10;
    public string strNormalMusic;
    public string strBossMusic;

    #region New Difficulty Tag

    /// <summary>
    /// Set by HandleGetAward even when strAward is empty.
    /// </summary>
    public bool hadGetAward = false;
    /// <summary>
    /// Computed in Init: false for an empty, "-1" or "~" award string.
    /// </summary>
    public bool existAward = false;

    #endregion New Difficulty Tag

    #region 外形表现参数

    public float fCameraDist = 12.5f;
    public float fCameraHeight = 1.7f;
    public float fCameraAngle = 40;

    #endregion 外形表现参数

    #region 需要的参数

    /// <summary>
    /// Built by Build: index 0 is the store, 1-10 are the normal floors, and 11 is the boss floor
    /// when one was found. It stays null until Build runs.
    /// </summary>
    private List<LayerDetails> layer_data;

    private Distriution monsterDistri;
    private Distriution boxMonsterDistri;

    private ChapterBox boxDistri;

    private Distriution ceramicsDistri;
    private Distriution runeDistri;
    private Distriution enchantDistri;
    private Distriution enchantingTableDistri;
    private Distriution overgildDistri;
    private Distriution dungeonDistri;
    private Distriution goldBagDistri;
    private Distriution trapDistri;
    private Distriution goldMonsterDistri;
    /// <summary>
    /// Build uses this table for enchanting-table placement. Only entries 4 and 9 are set, so the
    /// table appears on the fifth and tenth normal floors.
    /// </summary>
    private static int[] Default_Enchantint_Table = new int[] { 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

    private DistriRange[] ceramicsList;
    private DistriRange[] runeList;
    /// <summary>
    /// The pick list feeds Build's enchant pool for floors; the drop list is passed on to
    /// ChapterDrop.Build.
    /// </summary>
    private DistriRange[] enchantList_Pick;
    private DistriRange[] enchantList_Drop;
    private DistriRange[] trapList;
    private ChapterDrop dropData;
    private DistriRange[] dungeonList;

    /// <summary>
    /// Equipment candidates grouped by quality, taken from InitOutputEquipment. Every Build resets
    /// the iCurrOutput counters on its entries, and GetOutputEquipment raises them.
    /// </summary>
    private Dictionary<byte, List<ChapterEquipment>> output_equipment;
    public int iLimitRuneLevel;
    public int iDungeonBoss;
    public int iStoreLayout;
    public int iStoreNpc;

    //Medicine
    private int iHpMedicine;

    /// <summary>
    /// Total hp potions rolled for this run by Build, between min and max inclusive;
    /// iHpMedicineInCeramics is the part already placed in ceramics.
    /// </summary>
    private int iCurrHpMedicine;
    private int iHpMedicineInCeramics;
    private int iMinHpMedicine;
    private int iMaxHpMedicine;

    /// <summary>
    /// Same four values as the hp potion fields, for energy potions.
    /// </summary>
    private int iEnergyMedicine;
    private int iCurrEnergyMedicine;
    private int iEnergyMedicineInCeramics;
    private int iMinEnergyMedicine;
    private int iMaxEnergyMedicine;

    //战利品
    private DistriRange money_bag_range;

    //相机设置
    public float[] storeCameraInfo;
    /// <summary>
    /// Each camera array holds angle X, angle Y, height and distance in that order, as
    /// GeneralCameralSetting returns them; Build copies them into each LayerDetails.
    /// </summary>
    public float[] normalLayerCameraInfo;
    public float[] bossLayerCameraInfo;

    //场景颜色
    public UnityEngine.Color fogColor;
    public UnityEngine.Color lightColor;
    public Dictionary<string, UnityEngine.Color> materialColor;

    #endregion 需要的参数

    #region GetProperty

    /// <summary>
    /// Parses strAdAward as "type,count|type,count", where a missing count means 1, and returns one
    /// entry chosen uniformly as a new Props object. Parse failures are logged. Returns null when
    /// the string is empty or nothing parsed. It only creates the prop; it neither grants it nor
    /// sets hadGetAward.
    /// </summary>
    public Props HandleGetAdAward()
    {
        if (strAdAward == null || strAdAward == string.Empty)
        {
            return null;
        }
        //进行分割
        string[] awards = strAdAward.Split('|');
        if (awards == null || awards.Length < 1)
        {
            return null;
        }
        //循环读取
        string[] temp = null;
        List<int> prop_types = new List<int>();
        List<int> prop_counts = new List<int>();
        for (int i = 0; i < awards.Length; ++i)
        {
            try
            {
                temp = awards[i].Split(',');
                prop_types.Add(int.Parse(temp[0]));
                if (temp.Length > 1)
                {
                    prop_counts.Add(int.Parse(temp[1]));
                }
                else
                {
                    prop_counts.Add(1);
                }
            }
            catch (Exception ex)
            {
                Debuger.Log(ex.ToString());
            }
        }
        if (prop_counts.Count > 0)
        {
            // Example: "501,2|502" yields types [501,502] and counts [2,1]; index 1 gives one of
            // prop 502.
            int index = UnityEngine.Random.Range(0, prop_counts.Count);
            return PropsManager.CreateProps(prop_types[index], prop_counts[index], false);
        }
        return null;
    }

    //处理奖励
    public void HandleGetAward()
    {
        // Marked before any check, so a chapter with no award string still counts as collected.
        hadGetAward = true;
        if (strAward == null || strAward == string.Empty)
        {
            return;
        }
        //进行分割
        string[] awards = strAward.Split('|');
        if (awards == null || awards.Length < 1)
        {
            return;
        }
        //循环读取
        string[] temp = null;
        List<UIPropTipsItem.PropTip> props = new List<UIPropTipsItem.PropTip>();
        for (int i = 0; i < awards.Length; ++i)
        {
            try
            {
                temp = awards[i].Split(',');
                // Each entry needs both type and count. A missing count throws, is logged, and
                // that entry is skipped.
                Props p = PropsManager.CreateProps(int.Parse(temp[0]), int.Parse(temp[1]), false);
                //设置为不是新获得的道具
                p.isNewHarvest = false;
                props.Add(new UIPropTipsItem.PropTip(p));
                PropsManager.HandleGetProps(p, true, S._("篇章奖励"));
            }
            catch (Exception ex)
            {
                Debuger.Log(ex.ToString());
            }
        }
        //显示恭喜获得
        if (props.Count > 0)
        {
            // A single popup lists every entry that parsed.
            Control.guiManager.OpenGUI(new GainPropsGUI(props, null));
            props.Clear();
        }
    }

    /// <summary>
    /// True while CurrLayerIndex still points inside layer_data, so it needs Build first; with a
    /// boss floor the last valid index is 11.
    /// </summary>
    public bool ExistNextLayer
    {
        get
        {
            return iCurrLayerIndex < layer_data.Count;
        }
    }

    private int iCurrLayerIndex;
    private int iCurrLayerId;//计算出来，过程中不改变

    /// <summary>
    /// 当前层索引，此索引为layer_data索引
    /// </summary>
    public int CurrLayerIndex
    {
        get
        {
            return iCurrLayerIndex;
        }
        set
        {
            iCurrLayerIndex = value;
            // Example: chapter 101 at index 3 gives 101*100+3+1 = 10104. GetOutputEquipment
            // compares this id with each item's iMinLayer.
            iCurrLayerId = iChapterID * 100 + iCurrLayerIndex + 1;
        }
    }

    /// <summary>
    /// Rolls from the money range that Init found for iRefId; 0 when the chapter has none.
    /// </summary>
    public int RandomMoney
    {
        get
        {
            if (money_bag_range != null)
            {
                return money_bag_range.RandomValue;
            }
            return 0;
        }
    }

    //获取随机场景布局
    public int LayoutId
    {
        // Each read consumes a layout. Build reads it once per normal floor, so there are ten
        // reads per Build, and the pool is refilled only after it has emptied.
        get
        {
            //判断是否存在
            if (currSceneLayout == null || currSceneLayout.Count < 1)
            {
                //章节先于场景布局读入时, 非限定布局此时才取得布局列表
                if (limitSceneLayout.Count < 1)
                    limitSceneLayout = new List<int>(Control.mySceneManager.CurrLayoutList);
                currSceneLayout = new List<int>(limitSceneLayout);
            }
            int layout_id = 0;
            int index = UnityEngine.Random.Range(0, currSceneLayout.Count - 1);
            layout_id = currSceneLayout[index];
            //如果非限定布局则从玩家所判断的布局中删除
            currSceneLayout.RemoveAt(index);
            if (!exist_limit_scenelayout)
            {
                Control.mySceneManager.RemoveLayoutId(layout_id);
            }
            return layout_id;
        }
    }

    /// <summary>
    /// Indexes layer_data directly, so it throws before Build or past the last floor; check
    /// ExistNextLayer first.
    /// </summary>
    public LayerDetails CurrLayerDetails
    {
        get
        {
            return layer_data[iCurrLayerIndex];
        }
    }

    /// <summary>
    /// Draws one drop without replacement from the current floor's list and returns -1 when the
    /// list is empty. Build pads that list with -1 up to the number of monsters plus box monsters,
    /// so a draw can also yield a -1 entry, meaning nothing.
    /// </summary>
    public int GetCurrLayerDrop()
    {
        int drop = -1;
        if (CurrLayerDetails != null && CurrLayerDetails.drop_props_list.Count > 0)
        {
            int index = UnityEngine.Random.Range(0, CurrLayerDetails.drop_props_list.Count);
            drop = CurrLayerDetails.drop_props_list[index];
            CurrLayerDetails.drop_props_list.RemoveAt(index);
        }
        return drop;
    }

    #endregion GetProperty

    /// <summary>
    /// Picks an equipment prop of the given quality for the current floor, or returns -1.
    /// Candidates need iMinLayer at or below iCurrLayerId. Those still under their minimum output
    /// are preferred; only when none are left are those under their maximum used. Example: with min
    /// 1 and max 3, an item is preferred until it drops once, then stays eligible for two more
    /// drops, then not again until the next Build resets iCurrOutput.
    /// </summary>
    public int GetOutputEquipment(byte quality)
    {
        if (output_equipment == null || !output_equipment.ContainsKey(quality))
        {
            return -1;
        }
        List<int> normal = new List<int>();
        List<int> exception = new List<int>();
        List<int> target = new List<int>();
        ChapterEquipment ce = null;
        for (int i = 0; i < output_equipment[quality].Count; ++i)
        {
            ce = output_equipment[quality][i];
            //判断此装备出现层
            if (ce.iMinLayer > iCurrLayerId)
            {
                continue;
            }

            if (ce.iCurrOutput < ce.iMinOutput)
            {
                normal.Add(i);
            }
            else if (ce.iCurrOutput < ce.iMaxOutput)
            {
                exception.Add(i);
            }
        }
        target = normal;
        if (normal.Count <= 0)
        {
            target = exception;
        }
        if (target.Count <= 0)
        {
            return -1;
        }
        int index = UnityEngine.Random.Range(0, target.Count);
        index = target[index];
        ce = output_equipment[quality][index];
        ce.iCurrOutput++;
        return ce.iPropId;
    }

    /// <summary>
    /// Rolls a new run. Init, and InitOutputEquipment for equipment, must have run first. Each call
    /// builds a new layer_data, resets equipment counts and sets CurrLayerIndex back to the store.
    /// </summary>
    public void Build()
    {
        // Restarts the layout pool so each run can reuse the chapter's layouts.
        currSceneLayout = new List<int>(limitSceneLayout);
        //0、获取各种分布
        monsterDistri.CalculateAllValue();
        boxMonsterDistri.CalculateAllValue();
        ceramicsDistri.CalculateAllValue();
        runeDistri.CalculateAllValue();
        enchantDistri.CalculateAllValue();
        enchantingTableDistri.CalculateAllValue();
        overgildDistri.CalculateAllValue();
        dungeonDistri.CalculateAllValue();
        goldBagDistri.CalculateAllValue();
        trapDistri.CalculateAllValue();
        goldMonsterDistri.CalculateAllValue();
        //1、转化为每层数据
        int[] monster_e_layer = Distriution.DistriutionFixValueToArray(monsterDistri.CurrAllValue, LAYER_COUNT, monsterDistri.ElayerRanger);
        int[] boxMonster_e_layer = Distriution.DistriutionFixValueToArray(boxMonsterDistri.CurrAllValue, LAYER_COUNT, boxMonsterDistri.ElayerRanger);
        int[] ceramics_e_layer = Distriution.DistriutionFixValueToArray(ceramicsDistri.CurrAllValue, LAYER_COUNT, ceramicsDistri.ElayerRanger);
        int[] rune_e_layer = Distriution.DistriutionFixValueToArray(runeDistri.CurrAllValue, LAYER_COUNT, runeDistri.ElayerRanger);
        int[] enchant_e_layer = Distriution.DistriutionFixValueToArray(enchantDistri.CurrAllValue, LAYER_COUNT, enchantDistri.ElayerRanger);
        int[] enchant_table_layer = Default_Enchantint_Table;
        int[] overgild_e_layer = Distriution.DistriutionFixValueToArray(overgildDistri.CurrAllValue, LAYER_COUNT, overgildDistri.ElayerRanger);
        int[] dungeon_e_layer = Distriution.DistriutionFixValueToArray(dungeonDistri.CurrAllValue, LAYER_COUNT, dungeonDistri.ElayerRanger);
        int[] goldBag_e_layer = Distriution.DistriutionFixValueToArray(goldBagDistri.CurrAllValue, LAYER_COUNT, goldBagDistri.ElayerRanger);
        int[] trap_e_layer = Distriution.DistriutionFixValueToArray(trapDistri.CurrAllValue, LAYER_COUNT, trapDistri.ElayerRanger);
        int[] goldMonster_e_layer = Distriution.DistriutionFixValueToArray(goldMonsterDistri.CurrAllValue, LAYER_COUNT, goldMonsterDistri.ElayerRanger);
        //2、获取陶罐、符文、附魔的掉落列表、以及本回合药水
        iCurrHpMedicine = UnityEngine.Random.Range(iMinHpMedicine, iMaxHpMedicine + 1);
        iCurrEnergyMedicine = UnityEngine.Random.Range(iMinEnergyMedicine, iMaxEnergyMedicine + 1);
        List<int> ceramics_list = new List<int>();
        // The ceramics total is split across the chapter's ceramics items and expanded into a pool
        // of prop ids. InitCeramicsPropList also records how many potions it placed there.
        int[] values = Distriution.DistriutionFixValueToArray(ceramicsDistri.CurrAllValue, ceramicsList);
        InitCeramicsPropList(values, ceramicsList, ref ceramics_list);
        List<int> rune_list = new List<int>();
        values = Distriution.DistriutionFixValueToArray(runeDistri.CurrAllValue, runeList);
        InitPropList(values, runeList, ref rune_list);
        List<int> enchant_list = new List<int>();
        values = Distriution.DistriutionFixValueToArray(enchantDistri.CurrAllValue, enchantList_Pick);
        InitPropList(values, enchantList_Pick, ref enchant_list);
        List<int> trap_list = new List<int>();
        values = Distriution.DistriutionFixValueToArray(trapDistri.CurrAllValue, trapList);
        InitPropList(values, trapList, ref trap_list);
        List<int> dungeon_list = new List<int>();
        values = Distriution.DistriutionFixValueToArray(dungeonDistri.CurrAllValue, dungeonList);
        InitPropList(values, dungeonList, ref dungeon_list);
        if (dropData != null)
        {
            // Only potions not already placed in ceramics are left for drops: 5 hp potions with 2
            // in ceramics passes 3.
            dropData.Build(iCurrHpMedicine - iHpMedicineInCeramics, iCurrEnergyMedicine - iEnergyMedicineInCeramics, enchantList_Drop);
        }
        boxDistri.Build(iRefId);
        //3、构建各层数据
        layer_data = new List<LayerDetails>();
        LayerDetails ld = null;
        //3.1神秘商店
        ld = new LayerDetails();
        ld.iLayoutId = iStoreLayout;
        // Layer ids are iChapterID*100 plus the floor index: chapter 101 gives 10100 for the
        // store, 10101-10110 for the normal floors and 10111 for the boss.
        ld.iLayerId = iChapterID * 100;
        ld.iLayerIndex = LAYER_INDEX_MYTERYSTORE;
        ld.strMusic = strNormalMusic;
        ld.strName = S._("地宫秘市");
        ld.fCameraAngleX = storeCameraInfo[0];
        ld.fCameraAngleY = storeCameraInfo[1];
        ld.fCameraHeight = storeCameraInfo[2];
        ld.fCameraDis = storeCameraInfo[3];
        ld.npc_list = new List<int>();
        ld.npc_list.Add(iStoreNpc);
        layer_data.Add(ld);
        string build_log = string.Empty;
        //3.2各层数据
        for (int i = 0; i < LAYER_COUNT; ++i)
        {
            build_log = string.Format("Layer.{0}:", i + 1);
            ld = new LayerDetails();
            ld.iLayerId = iChapterID * 100 + i + 1;
            ld.iLayoutId = LayoutId;
            ld.iLayerIndex = i + 1;
            ld.strMusic = strNormalMusic;
            // The high 32 bits carry the layer id and the low bits the mode; ChapterManager
            // receives this key for the monster, box monster and gold monster lookups.
            ld.iLayerRefid = (((long)ld.iLayerId) << 32) + iMode;
            // The shown floor number counts across chapters: chapter 102 at i = 0 gives (2-1)*10+1
            // = 11.
            ld.strName = string.Format(S._("地宫{0}层"), (iChapterID % 100 - 1) * LAYER_COUNT + i + 1);
            //符文
            ld.rune_list = RandomList(rune_e_layer[i], ref rune_list);
            build_log += DebugLoger(S._("符印"), rune_e_layer[i], ld.rune_list);
            //陶罐
            ld.ceramics_props_list = RandomList(ceramics_e_layer[i], ref ceramics_list);
            //特殊处理101_1层陶罐绷带
            if (iChapterID == 101 && iMode == 0 && State == EChapterState.Locked && i == 1)
            {
                if (ld.ceramics_props_list.Count > 0)
                {
                    ld.ceramics_props_list.RemoveAt(0);
                }
                ld.ceramics_props_list.Add(PROP_LAYER_1_3);
            }
            build_log += DebugLoger(S._("陶罐"), ceramics_e_layer[i], ld.ceramics_props_list);
            //附魔(表示所有可用附魔)
            ld.enchant_props_list = RandomList(enchant_e_layer[i], ref enchant_list);
            build_log += DebugLoger(S._("附魔"), enchant_e_layer[i], ld.enchant_props_list);
            //机关
            ld.trap_list = RandomList(trap_e_layer[i], ref trap_list);
            build_log += DebugLoger(S._("机关"), trap_e_layer[i], ld.trap_list);
            //怪物
            ld.monster_list = ChapterManager.GetLayerMonsterDis(ld.iLayerRefid, monster_e_layer[i]);
            ld.box_monster_list = ChapterManager.GetLayerBoxMonsterDis(ld.iLayerRefid, boxMonster_e_layer[i]);
            build_log += DebugLoger(S._("怪物"), monster_e_layer[i], ld.monster_list);
            build_log += DebugLoger(S._("箱子怪物"), boxMonster_e_layer[i], ld.box_monster_list);
            //新的箱子随机分布
            ld.box_list = boxDistri.GetBox(i);
            build_log += DebugLoger(S._("箱子"), ld.box_list.Count, ld.box_list);
            //金怪(如果区域有则随机一个)
            ld.gold_monster = -1;
            //附魔台、炼金台
            ld.exist_overgild_table = overgild_e_layer[i] > 0;
            // Placement comes from Default_Enchantint_Table, not from a rolled distribution.
            ld.exist_enchant_table = enchant_table_layer[i] > 0;
            //金袋子数量
            ld.iGoldBagCount = goldBag_e_layer[i];
            build_log += string.Format(S._("金袋子_{0}::附魔台_{1}::炼金台_{2}\n"), ld.iGoldBagCount, ld.exist_enchant_table, ld.exist_overgild_table);
            //掉落(其分布实际与lootmonster对应)
            ld.drop_props_list = dropData != null ? dropData.GetDrop(i) : new List<int>();
            if (ld.drop_props_list.Count < ld.monster_list.Count + ld.box_monster_list.Count)
            {
                // Example: 3 monsters, 1 box monster and 2 drops add two -1 entries, giving 4.
                for (int j = 0, count = ld.monster_list.Count + ld.box_monster_list.Count - ld.drop_props_list.Count; j < count; ++j)
                {
                    ld.drop_props_list.Add(-1);
                }
            }
            build_log += DebugLoger(S._("掉落"), 0, ld.drop_props_list);
            //金怪
            if (goldMonster_e_layer[i] > 0)
            {
                ld.gold_monster = ChapterManager.GetGoldMonster(ld.iLayerRefid);
                build_log += string.Format(S._("金怪_1::{0}\n"), ld.gold_monster);
            }
            else
            {
                build_log += string.Format(S._("金怪_0::\n"));
            }
            //地牢(如果有则随机一个)
            if (dungeon_e_layer[i] > 0 && dungeon_list.Count > 0)
            {
                ld.iDungeon = RandomList(1, ref dungeon_list)[0];
                build_log += string.Format(S._("地牢_1::{0}\n"), ld.iDungeon);
            }
            else
            {
                build_log += string.Format(S._("地牢_0::\n"));
            }
            //相机设置
            ld.fCameraAngleX = normalLayerCameraInfo[0];
            ld.fCameraAngleY = normalLayerCameraInfo[1];
            ld.fCameraHeight = normalLayerCameraInfo[2];
            ld.fCameraDis = normalLayerCameraInfo[3];
            //加入队列
            layer_data.Add(ld);
        }
        //3.3BOSS BOSS层无路径
        if (iDungeonBoss > 0)
        {
            DungeonBoss boss = ChapterManager.GetDungeonBoss(iDungeonBoss);
            if (boss != null)
            {
                ld = new LayerDetails();
                ld.iLayoutId = boss.iLayoutId;
                ld.iLayerId = iChapterID * 100 + LAYER_INDEX_BOSS;
                ld.iLayerIndex = LAYER_INDEX_BOSS;
                ld.strMusic = strBossMusic;
                ld.strName = S._("恐怖的密室");
                ld.monster_list = new List<int>();
                ld.monster_list.Add(boss.iMonster);
                ld.box_list = new List<int>();
                // Chest ids are repeated by their matching counts: ids [7,9] with numbers [2,1]
                // give [7,7,9].
                for (int i = 0; i < boss.treasureChestsIds.Length; ++i)
                {
                    for (int j = 0; j < boss.treasureChestsNumbers[i]; ++j)
                    {
                        ld.box_list.Add(boss.treasureChestsIds[i]);
                    }
                }
                //添加陶罐
                if (boss.iCeramicsCount > 0 && boss.iCeramicsProps != null && boss.iCeramicsProps.Length > 0)
                {
                    ld.ceramics_props_list = new List<int>();
                    for (int i = 0; i < boss.iCeramicsCount; ++i)
                    {
                        // Boss ceramics are drawn with replacement, so the same prop can repeat.
                        ld.ceramics_props_list.Add(boss.iCeramicsProps[UnityEngine.Random.Range(0, boss.iCeramicsProps.Length)]);
                    }
                }
                //相机设置
                ld.fCameraAngleX = bossLayerCameraInfo[0];
                ld.fCameraAngleY = bossLayerCameraInfo[1];
                ld.fCameraHeight = bossLayerCameraInfo[2];
                ld.fCameraDis = bossLayerCameraInfo[3];
                layer_data.Add(ld);
            }
        }
        // Resets every equipment counter so that GetOutputEquipment's min and max limits apply per
        // run.
        if (output_equipment != null)
        {
            foreach (List<ChapterEquipment> ceList in output_equipment.Values)
            {
                for (int i = 0; i < ceList.Count; ++i)
                {
                    ceList[i].iCurrOutput = 0;
                }
            }
        }
        // Goes through the setter so iCurrLayerId is recomputed for the store floor.
        CurrLayerIndex = 0;
    }

    /// <summary>
    /// Appends a count and the list to info: ("X", 2, [5, 7]) gives "X_2::_5_7\n". An empty or null
    /// list gives "X_0::\n" whatever the count.
    /// </summary>
    private string DebugLoger(string info, int count, List<int> list)
    {
        if (list != null && list.Count > 0)
        {
            info += string.Format("_{0}::", count);
            for (int j = 0; j < list.Count; ++j)
            {
                info += string.Format("_{0}", list[j]);
            }
            info += "\n";
        }
        else
        {
            info += string.Format("_0::\n");
        }
        return info;
    }

    /// <summary>
    /// Draws number ids without replacement, removing each from target. A null or empty pool
    /// returns an empty list, as does a number of zero or less. Otherwise number must not exceed
    /// target.Count, since a draw from an emptied pool indexes an empty list and throws.
    /// </summary>
    public static List<int> RandomList(int number, ref List<int> target)
    {
        if (target == null || target.Count < 1)
        {
            return new List<int>();
        }
        List<int> list = new List<int>();
        //随机陶罐列表
        int index = 0;
        for (int i = 0; i < number; ++i)
        {
            index = UnityEngine.Random.Range(0, target.Count);
            list.Add(target[index]);
            target.RemoveAt(index);
        }
        return list;
    }

    /// <summary>
    /// Expands per-item counts into a flat pool, pairing props_dis and ori_list by index: counts
    /// [2,1] for ids [A,B] give [A,A,B]. It also resets both potion totals and then counts how many
    /// pool entries are the configured hp and energy potion ids.
    /// </summary>
    private void InitCeramicsPropList(int[] props_dis, DistriRange[] ori_list, ref List<int> target)
    {
        iHpMedicineInCeramics = 0;
        iEnergyMedicineInCeramics = 0;
        int prop_id = 0;
        for (int i = 0; i < props_dis.Length; ++i)
        {
            prop_id = ori_list[i].iId;
            if (prop_id == iHpMedicine)
            {
                iHpMedicineInCeramics += props_dis[i];
            }
            else if (prop_id == iEnergyMedicine)
            {
                iEnergyMedicineInCeramics += props_dis[i];
            }
            for (int j = 0; j < props_dis[i]; ++j)
            {
                target.Add(prop_id);
            }
        }
    }

    /// <summary>
    /// Same expansion without potion counting; a null count array leaves target unchanged.
    /// </summary>
    public static void InitPropList(int[] props_dis, DistriRange[] ori_list, ref List<int> target)
    {
        if (props_dis == null)
        {
            return;
        }
        int prop_id = 0;
        for (int i = 0; i < props_dis.Length; ++i)
        {
            prop_id = ori_list[i].iId;
            for (int j = 0; j < props_dis[i]; ++j)
            {
                target.Add(prop_id);
            }
        }
    }

    //初始化限制区域
    private void InitLimitLayout(string limit_layout)
    {
        // Parses "a-b|c" into layout ids, with inclusive ranges: "3-5|8" gives 3, 4, 5 and 8. When
        // the string is null, "-1" or "~", or yields no ids, the scene manager's current layouts
        // are used instead, without a limit.
        limitSceneLayout = new List<int>();
        if (limit_layout == null || limit_layout == "-1" || limit_layout == "~")
        {
            limitSceneLayout = new List<int>(Control.mySceneManager.CurrLayoutList);
            return;
        }
        exist_limit_scenelayout = true;
        //分割
        string[] layers = limit_layout.Split('|');
        string[] temp;
        int start;
        int end;
        for (int i = 0; i < layers.Length; ++i)
        {
            temp = layers[i].Split('-');
            try
            {
                if (temp.Length > 1)
                {
                    start = int.Parse(temp[0]);
                    end = int.Parse(temp[1]);
                    for (int j = start; j <= end; ++j)
                    {
                        limitSceneLayout.Add(j);
                    }
                }
                else
                {
                    limitSceneLayout.Add(int.Parse(temp[0]));
                }
            }
            catch (UnityEngine.UnityException)
            {
            }
        }
        if (limitSceneLayout.Count < 1)
        {
            exist_limit_scenelayout = false;
            limitSceneLayout = new List<int>(Control.mySceneManager.CurrLayoutList);
            return;
        }
    }

    /// <summary>
    /// Reads the chapter's columns from file strictly in sequence, so the order of GetString and
    /// GetInt calls must match the data layout; adding or moving a read shifts every later field.
    /// iRefId must be set before the call, since it keys every dictionary lookup below. A chapter
    /// absent from a dictionary leaves that field unchanged.
    /// </summary>
    public void Init(FileIO file,
        Dictionary<long, List<DistriRange>> ceramics_dic,
        Dictionary<long, List<DistriRange>> rune_dic,
        Dictionary<long, List<DistriRange>> enchant_dic_pick,
        Dictionary<long, List<DistriRange>> enchant_dic_drop,
        Dictionary<long, ChapterDrop> drop_dic,
        Dictionary<long, List<DistriRange>> trap_dic,
        Dictionary<long, DistriRange> money_data,
        Dictionary<long, List<DistriRange>> dungeon_dic)
    {
        Distriution.InitDistriution(ref monsterDistri, file.GetString());
        Distriution.InitDistriution(ref boxMonsterDistri, file.GetString());
        // The box column is parsed by ChapterBox rather than as a Distriution, between the box
        // monster and ceramics columns.
        boxDistri = new ChapterBox(file.GetString());
        Distriution.InitDistriution(ref ceramicsDistri, file.GetString());
        Distriution.InitDistriution(ref runeDistri, file.GetString());
        Distriution.InitDistriution(ref enchantDistri, file.GetString());
        Distriution.InitDistriution(ref enchantingTableDistri, file.GetString());
        Distriution.InitDistriution(ref overgildDistri, file.GetString());
        Distriution.InitDistriution(ref dungeonDistri, file.GetString());
        Distriution.InitDistriution(ref goldBagDistri, file.GetString());
        Distriution.InitDistriution(ref trapDistri, file.GetString());
        Distriution.InitDistriution(ref goldMonsterDistri, file.GetString());
        //初始化药水
        InitMedicine(ref iHpMedicine, ref iMinHpMedicine, ref iMaxHpMedicine, file.GetString());
        InitMedicine(ref iEnergyMedicine, ref iMinEnergyMedicine, ref iMaxEnergyMedicine, file.GetString());
        //码数限制
        iLimitRuneLevel = file.GetInt();
        iStoreNpc = file.GetInt();
        iStoreLayout = file.GetInt();
        iDungeonBoss = file.GetInt();
        storeCameraInfo = GeneralCameralSetting(file.GetString());
        normalLayerCameraInfo = GeneralCameralSetting(file.GetString());
        bossLayerCameraInfo = GeneralCameralSetting(file.GetString());
        //音乐
        strNormalMusic = Resource.GetResourceName(file.GetInt());
        strBossMusic = Resource.GetResourceName(file.GetInt());
        //奖励
        strAward = file.GetString();
        existAward = strAward != null && strAward != string.Empty && strAward != "-1" && strAward != "~";
        strAdAward = file.GetString();
        //场景颜色值设置
        lightColor = Utils.Str2Color(file.GetString());
        fogColor = Utils.Str2Color(file.GetString());
        InitMaterialColor(file.GetString());
        //限制场景布局
        InitLimitLayout(file.GetString());
        //初始化陶罐
        if (ceramics_dic.ContainsKey(iRefId))
        {
            ceramicsList = ceramics_dic[iRefId].ToArray();
        }
        //初始化符印
        if (rune_dic.ContainsKey(iRefId))
        {
            runeList = rune_dic[iRefId].ToArray();
        }
        //初始化附魔
        if (enchant_dic_pick.ContainsKey(iRefId))
        {
            enchantList_Pick = enchant_dic_pick[iRefId].ToArray();
            // Assumes enchant_dic_drop has every key that enchant_dic_pick has; otherwise this
            // indexer throws.
            enchantList_Drop = enchant_dic_drop[iRefId].ToArray();
        }
        //初始化掉落
        if (drop_dic.ContainsKey(iRefId))
        {
            dropData = drop_dic[iRefId];
        }
        //添加机关
        if (trap_dic.ContainsKey(iRefId))
        {
            trapList = trap_dic[iRefId].ToArray();
        }
        //初始化金袋随机
        if (money_data.ContainsKey(iRefId))
        {
            money_bag_range = money_data[iRefId];
        }
        //添加地牢
        if (dungeon_dic.ContainsKey(iRefId))
        {
            dungeonList = dungeon_dic[iRefId].ToArray();
        }
    }

    /// <summary>
    /// Parses "name@color|name@color" into materialColor. A later duplicate name overwrites the
    /// earlier one, and entries without '@' are skipped. null or "-1" leaves materialColor unset.
    /// </summary>
    private void InitMaterialColor(string file)
    {
        if (file == null || file == "-1")
        {
            return;
        }
        string[] colorcfgs = file.Split('|');
        if (colorcfgs == null || colorcfgs.Length < 1)
        {
            return;
        }
        materialColor = new Dictionary<string, UnityEngine.Color>();
        string[] cfg = null;
        for (int i = 0; i < colorcfgs.Length; ++i)
        {
            cfg = colorcfgs[i].Split('@');
            if (cfg != null && cfg.Length < 2)
            {
                continue;
            }
            if (materialColor.ContainsKey(cfg[0]))
            {
                materialColor[cfg[0]] = Utils.Str2Color(cfg[1]);
            }
            else
            {
                materialColor.Add(cfg[0], Utils.Str2Color(cfg[1]));
            }
        }
    }

    /// <summary>
    /// Returns angle X, angle Y, height and distance, defaulting to 40, 0, 1.5 and 12.5. Values are
    /// parsed in order and a failure stops there, so "30,5" yields 30, 5, 1.5, 12.5 after logging
    /// the missing third value.
    /// </summary>
    public static float[] GeneralCameralSetting(string info)
    {
        float[] result = new float[] { 40, 0, 1.5f, 12.5f };
        if (info == null || info == string.Empty || info == "-1")
        {
            return result;
        }
        string[] temp = info.Split(new char[] { ',' });
        if (temp == null || temp.Length < 1)
        {
            return result;
        }
        try
        {
            result[0] = float.Parse(temp[0]);
            result[1] = float.Parse(temp[1]);
            result[2] = float.Parse(temp[2]);
            result[3] = float.Parse(temp[3]);
        }
        catch (Exception e)
        {
            Debuger.Log(e.ToString());
            return result;
        }
        return result;
    }

    /// <summary>
    /// Keeps a reference to this chapter's quality table from the shared dictionary, so the
    /// iCurrOutput counters live on the shared entries.
    /// </summary>
    public void InitOutputEquipment(Dictionary<long, Dictionary<byte, List<ChapterEquipment>>> output_equipment)
    {
        if (output_equipment.ContainsKey(iRefId))
        {
            this.output_equipment = output_equipment[iRefId];
        }
    }

    //初始化药水
    private void InitMedicine(ref int id, ref int min, ref int max, string value)
    {
        // Reads "id,min,max". null or "-1" leaves all three unchanged, and a parse failure keeps
        // whatever was parsed before it.
        if (value == null || value == "-1")
        {
            return;
        }
        string[] result = value.Split(',');
        if (result == null || result.Length < 1)
        {
            return;
        }
        try
        {
            id = int.Parse(result[0]);
            min = int.Parse(result[1]);
            max = int.Parse(result[2]);
        }
        catch (Exception)
        {
        }
    }
}
