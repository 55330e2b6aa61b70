/*
 * Keeps the player's inventory in two static lists, one for items already owned and one for items
 * picked up during the current run, plus a per-template stack total, and saves both lists to
 * PlayerPrefs as '|'-separated text. Item templates and the tables for strengthening, enchanting
 * and remoulding equipment are read from binary .dat files into static dictionaries by
 * LoadBasePropsFromDat. CreateProps builds items from those templates and returns null for unknown
 * ids, so that load has to run before saved items are restored or new ones granted. Gains go
 * through HandleGetProps and AddPropsToList, which stack items, respect the bag size and raise
 * onGetProps; spending goes through HandleUsePropsByTemplateId. BackToTown either merges
 * gold-quality pickups into the owned list or restores the owned list from the snapshot that
 * SaveHadProp(true) wrote.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using ComponentEngine;

public class PropsManager
{
	public const int MAX_STRENGTHEN_LEVEL	= 10;

	/// <summary>
	/// Template ids handled as currencies on the player record instead of bag items; every method
	/// here that checks for an id below 1000 switches on these values.
	/// </summary>
	public const int PROP_DIAMOND			= 1;
	public const int PROP_GOLD				= 2;
	public const int RPOP_EXP				= 3;
	public const int PROP_ACHIEVEMENT		= 4;

    public static int iMaxPropsId = 10000000;
    /// <summary>
    /// Item templates keyed by template id, filled by LoadBasePropsFromDat; CreateProps and
    /// GetWaresAttr read from it.
    /// </summary>
    private static Dictionary<int, BaseProps> allBaseProps;         // 基础道具

    /// <summary>
    /// Main attribute value ranges keyed by the id read from the file; GetMainAttr returns null for
    /// an id that is not present.
    /// </summary>
    private static Dictionary<int, AttrValueRange> allMainAttr;
    /// <summary>
    /// Key is (id &lt;&lt; 32) + the byte read beside it, so id 5 with byte 2 gives 21474836482;
    /// each key holds a list of candidate assist attribute ranges that RemouldEquipment picks from.
    /// </summary>
    private static Dictionary<long, List<AttrValueRange>> allChapterAssistAttr;
	/// <summary>
	/// Per-level attribute gains keyed the same way, looked up by an item's iChapterRefid; the
	/// inner dictionary maps an attribute type to the amount added for each strengthen level.
	/// </summary>
	private static Dictionary<long, Dictionary<EnumAttrType, int>> allStrengthenAffect;
	/// <summary>
	/// Success-rate rows grouped by main chapter; CheckStrengthenConsume picks the row whose
	/// addition chapter matches the material item.
	/// </summary>
	private static Dictionary<int, List<StrengthenSuccessRate>> allStrengthenSuccessRate;
	/// <summary>
	/// Strengthen cost rows grouped by main chapter, one row per target strengthen level.
	/// </summary>
	private static Dictionary<int, List<StrengthenConsume>> allStrengthenConsume;
	/// <summary>
	/// Enchant value ranges keyed by (value chapter &lt;&lt; 32) + item mode, as rebuilt in
	/// GetEnchantValueRange.
	/// </summary>
	private static Dictionary<long, List<AttrValueRange>> allEnchantAffect;
	/// <summary>
	/// Rows grouped by enchant level that map an equipment chapter to the value chapter used for
	/// the key in allEnchantAffect.
	/// </summary>
	private static Dictionary<int, List<EnchantEvaluation>> allEnchantEvaluation;
    /// <summary>
    /// One remould cost row per chapter; a second row for the same chapter makes the Add in the
    /// loader throw.
    /// </summary>
    private static Dictionary<int, RemouldConsume> allRemouldConsume;

	/// <summary>
	/// Creating an instance replaces the shared template table and the owned list with empty ones,
	/// so templates or owned items loaded before that are dropped.
	/// </summary>
	public PropsManager()
	{
        allBaseProps = new Dictionary<int, BaseProps>();
        myProps = new List<Props>();
	}

	/// <summary>
	/// Creates every shared collection except curr_equip_prop, which stays null until
	/// InitDefaultEquipProp runs.
	/// </summary>
	static PropsManager()
	{
		myProps = new List<Props>();
		toAddProps = new List<Props>();
        allBaseProps = new Dictionary<int, BaseProps>();

        allMainAttr = new Dictionary<int, AttrValueRange>();
        allChapterAssistAttr = new Dictionary<long, List<AttrValueRange>>();
		allStrengthenAffect = new Dictionary<long, Dictionary<EnumAttrType, int>>();
		allStrengthenConsume = new Dictionary<int, List<StrengthenConsume>>();
		allStrengthenSuccessRate = new Dictionary<int, List<StrengthenSuccessRate>>();
		allEnchantAffect = new Dictionary<long, List<AttrValueRange>>();
		allEnchantEvaluation = new Dictionary<int, List<EnchantEvaluation>>();
        allRemouldConsume = new Dictionary<int, RemouldConsume>();

        propsCount = new Dictionary<int, int>();
        unLockPackageConsume = new List<UnlockPackageConsume>();
	}
//======================================================================================
	#region	玩家道具
    public delegate void OnGetProps(Props prop, int count);
    public delegate void OnUseProps(int template, int cout);
    public delegate void OnDSProp(Props prop);
	/// <summary>
	/// 行囊最大只能装多少种道具
	/// </summary>
    public static int MAX_PROPS_COUNT = 84;
    /// <summary>
    /// CURR_BAG_COUNT is kept equal to CURR_PAGE_COUNT * PROPS_COUNT_PER_PAGE by InitHadProps and
    /// HanleUnlockPackage; owned and picked-up items together count against it.
    /// </summary>
    public static int PROPS_COUNT_PER_PAGE = 21;
    public static int CURR_BAG_COUNT = 21;
    public static int CURR_PAGE_COUNT = 1;
    public delegate void UnLockPackage();
    /// <summary>
    /// Raised by HanleUnlockPackage after a page has been added.
    /// </summary>
    public static UnLockPackage unlockPackage;
    /// <summary>
    /// Raised with the item and the number actually added whenever items enter either list.
    /// </summary>
    public static OnGetProps onGetProps;
    /// <summary>
    /// Raised with a template id and the amount spent.
    /// </summary>
    public static OnUseProps onUseProps;
    /// <summary>
    /// Raised when an item leaves the bag through DelProp or HandleSellOrDelProps.
    /// </summary>
    public static OnDSProp onDSProps;

    /// <summary>
    /// Items the player owns; entries with isNewHarvest false go here.
    /// </summary>
    private static List<Props> myProps;
	/// <summary>
	/// Items picked up during the current run (isNewHarvest true); BackToTown decides which of them
	/// are kept.
	/// </summary>
	private static List<Props> toAddProps;
    /// <summary>
    /// Total stack per template across both lists, used by GetPropsCount and CheckHadEnoughProps;
    /// currency ids are not stored here, and equipment moved by HandleDemountEquipment is not added
    /// to it.
    /// </summary>
    private static Dictionary<int, int> propsCount;
    /// <summary>
    /// Template ids of the equipment the player carries, saved as '|'-separated ints.
    /// </summary>
    private static int[] curr_equip_prop;
    private static List<UnlockPackageConsume> unLockPackageConsume;
	/// <summary>
	/// Empties both item lists; the counts in propsCount and the saved PlayerPrefs data are left as
	/// they are.
	/// </summary>
	public static void DelSaveData()
	{
		myProps.Clear();
		toAddProps.Clear();
	}
    /// <summary>
    /// 初始化可配置项
    /// </summary>
    public static void InitConfig(string info)
    {
        // Expected format is "perPage|currentSlots|maxSlots"; "-1" means no override and keeps the
        // defaults.
        if (info == null || info == "-1")
        {
            return;
        }
        string[] str_array = info.Split('|');
        try {
            PROPS_COUNT_PER_PAGE = int.Parse(str_array[0]);
            CURR_BAG_COUNT = int.Parse(str_array[1]);
            MAX_PROPS_COUNT = int.Parse(str_array[2]);
            // Integer division, so "21|42|84" gives 2 pages and a slot count that is not a
            // multiple of the page size is rounded down to whole pages.
            CURR_PAGE_COUNT = CURR_BAG_COUNT / PROPS_COUNT_PER_PAGE;
        } catch(UnityException){}
    }

    /// <summary>
    /// 从玩家存档中读取他拥有的道具
    /// </summary>
	public static void InitHadProps()
	{
        // The saved page count decides the bag size, so PROPS_COUNT_PER_PAGE from InitConfig must
        // already be set; 2 pages of 21 give 42 slots.
        CURR_PAGE_COUNT = PlayerPrefs.GetInt(RecordId.PACKAGE_STATE);
        CURR_BAG_COUNT = CURR_PAGE_COUNT * PROPS_COUNT_PER_PAGE;
        // Entries go through AddPropsWithoutCompute, so saved stacks are restored as they were,
        // without merging or a capacity check, and propsCount is rebuilt from them.
        InitHadProps(ref myProps, PlayerPrefs.GetString(RecordId.PROPS_STATE));
		InitHadProps(ref toAddProps, PlayerPrefs.GetString(RecordId.CONTINUE_PROPS_STATE));
        // Reads the carried-equipment list only after the bag lists have been restored.
        LoadEquipPropList();
	}
    private static void LoadEquipPropList()
    {
        // Relies on curr_equip_prop already being sized by InitDefaultEquipProp; the saved values
        // only overwrite its slots.
        string str_list = PlayerPrefs.GetString(RecordId.EQUIP_PROP_STATE);        
        string[] list = str_list.Split('|');

        for(int i = 0; i < list.Length; i++)
        {
            // Saved entries beyond the array length are ignored, so the default list fixes how
            // many slots there are.
            if (curr_equip_prop.Length <= i)
            {
                break;
            }
            curr_equip_prop[i] = int.Parse(list[i]);
        }
    }
    /// <summary>
    /// Sets both the length and the initial contents of curr_equip_prop from a '|'-separated id
    /// list; "-1" leaves it unchanged.
    /// </summary>
    public static void InitDefaultEquipProp(string str_prop)
    {
        if (str_prop == null || str_prop == "-1")
        {
            return;
        }
        string[] str_prop_list = str_prop.Split('|');
        if (str_prop_list == null || str_prop_list.Length < 1)
        {
            return;
        }
        List<int> prop = new List<int>();
        for (int i = 0; i < str_prop_list.Length; i++)
        {
            prop.Add(int.Parse(str_prop_list[i]));
        }
        curr_equip_prop = prop.ToArray();
    }
	/// <summary>
	/// Record is '|'-separated; an entry without '#' is a plain item "template,stack[,quality]",
	/// and an entry with '#' is equipment in the layout written by GenerateEquipmentString.
	/// </summary>
	public static void InitHadProps(ref List<Props> list, string record)
	{
        if (record == null || record == "-1")
        {
            return;
        }
		
		
		string[] props_list = record.Split('|');
        if (props_list == null || props_list.Length < 1)
        {
            return;
        }
		Props prop = null;        
        string[] prop_detail = null;
        foreach (string valid_prop in props_list)
        {
            // Each entry is parsed inside its own try, so a malformed or unknown entry is skipped
            // and the rest still load.
            try
            {
                if (valid_prop == null)
                {
                    continue;
                }
                prop_detail = valid_prop.Split('#');
                if (prop_detail == null || prop_detail.Length < 1)
                {
                    continue;
                }
                if (prop_detail.Length < 2)
                {
                    prop_detail = prop_detail[0].Split(',');
                    // Created with a stack of 1 and then overwritten with the saved stack, so an
                    // item whose template is gone yields null here and the entry is dropped
                    // through the exception handler.
                    prop = CreateProps(int.Parse(prop_detail[0]), 1, false);
                    if (prop_detail.Length > 2)
                    {
                        // Quality is the third field and stack the second, matching the order
                        // written by PropsListToString.
                        prop.Quality = short.Parse(prop_detail[2]);
                    }
                    if (prop_detail.Length > 1)
                    {
                        prop.iCurrStack = int.Parse(prop_detail[1]);                 
                    }
                    AddPropsWithoutCompute(ref list, prop);
                    continue;
                }
                // A null result, for an unknown template, is ignored by AddPropsWithoutCompute.
                AddPropsWithoutCompute(ref list, GeneralEquipmentByRecord(prop_detail));
            }
            catch (System.Exception)
            {

            }
        }
	}

	/// <summary>
	/// 根据存档所保存的数据生成装备
	/// </summary>
	/// <param name="full_data">装备存档数据</param>
    public static Props GeneralEquipmentByRecord(string[] full_data)
    {
        // Section 0 is "template,strengthenLevel,quality,newFlag" and section 1 is
        // "remouldIndex,remouldTime"; sections 2 to 4 hold main, assist and enchant attributes.
        string[] base_data = full_data[0].Split(',');
        // Created with record set to true, and its attributes are then overwritten with the saved
        // ones.
        Props prop = CreateProps(int.Parse(base_data[0]), 1, true);
        if (prop == null)
        {
            return null;
        }
        prop.StrengthenLevel = int.Parse(base_data[1]);
        prop.Quality = short.Parse(base_data[2]);
		// A flag of 1 marks the item as picked up during a run.
		prop.isNewHarvest = int.Parse(base_data[3]) == 1;
        string[] remould_data = full_data[1].Split(',');
        if (remould_data != null && remould_data.Length > 0)
        {
            prop.iRemouldAssistAttrIndex = int.Parse(remould_data[0]);
            prop.iRemouldTime = int.Parse(remould_data[1]);
        }
        // An empty section means the item had no attributes of that kind, and the corresponding
        // field keeps what the constructor gave it.
        if (full_data[2] != string.Empty)
        {
            // Attributes are '@'-separated "type,value" pairs; for example "5,120@6,30" gives two
            // main attributes.
            string[] main_attr = full_data[2].Split('@');
            if (main_attr != null && main_attr.Length > 0)
            {
                prop.mainAttr = new Attr[main_attr.Length];
                string[] attr_item = null;
                for (int i = 0; i < main_attr.Length; i++)
                {
                    attr_item = main_attr[i].Split(',');
                    prop.mainAttr[i] = new Attr((EnumAttrType)int.Parse(attr_item[0]), int.Parse(attr_item[1]));
                }
            }
        }
        if (full_data[3] != string.Empty)
        {
            string[] assist_attr = full_data[3].Split('@');
            if (assist_attr != null && assist_attr.Length > 0)
            {
                prop.assistAttr = new Attr[assist_attr.Length];
                string[] attr_item = null;
                for (int i = 0; i < assist_attr.Length; i++)
                {
                    attr_item = assist_attr[i].Split(',');
                    prop.assistAttr[i] = new Attr((EnumAttrType)int.Parse(attr_item[0]), int.Parse(attr_item[1]));
                }
            }
        }
        if (full_data[4] != string.Empty)
        {
            string[] enchant_attr = full_data[4].Split(',');
            if (enchant_attr != null && enchant_attr.Length > 0)
            {
                prop.enchantAttr = new Attr((EnumAttrType)int.Parse(enchant_attr[0]), int.Parse(enchant_attr[1]));
            }
        }
        return prop;
    }
    /// <summary>
    /// 保存玩家有效的道具列表
    /// </summary>
    public static void SaveHadProp(bool temp = false)
    {
        // Each of the four equipment-processing windows that is currently open gets HandleTempProp
        // called before the lists are serialised, so whatever they do to their held items is
        // reflected in the save.
        EnchantGUI enchant = (EnchantGUI)Control.guiManager.FindGUI(GUIDef.GUI_EnchantGUI);
        if (enchant != null)
        {
            enchant.HandleTempProp();
        }
        StrengthenGUI strength = (StrengthenGUI)Control.guiManager.FindGUI(GUIDef.GUI_StrengthenGUI);
        if (strength != null)
        {
            strength.HandleTempProp();
        }
        GildGUI gild = (GildGUI)Control.guiManager.FindGUI(GUIDef.GUI_GildGUI);
        if (gild != null)
        {
            gild.HandleTempProp();
        }
        ReformGUI reform = (ReformGUI)Control.guiManager.FindGUI(GUIDef.GUI_ReformGUI);
        if (reform != null)
        {
            reform.HandleTempProp();
        }
        // With temp set, only the owned list is written to the snapshot key that BackToTown(false)
        // restores from, and the remaining save steps are skipped.
        if (!temp)
        {
            PlayerPrefs.SetString(RecordId.PROPS_STATE, PropsListToString(myProps));
        }else
        {
            PlayerPrefs.SetString(RecordId.TEMP_RECORD_PROPS, PropsListToString(myProps));
            Control.playerManager.SaveEquipmentData(true);
            return;
        }
		// A full save also stores the picked-up list, the unlocked page count and the
		// carried-equipment list.
		PlayerPrefs.SetString(RecordId.CONTINUE_PROPS_STATE, PropsListToString(toAddProps));
        PlayerPrefs.SetInt(RecordId.PACKAGE_STATE, CURR_PAGE_COUNT);
        SaveEquipPropList();
        Control.playerManager.SaveEquipmentData(false);
    }
    
    /// <summary>
    /// 生成玩家持有的道具的具体存档信息
    /// </summary>
    /// <param name="list">玩家持有道具列表</param>
    /// <returns>该信息用于存档</returns>
    public static string PropsListToString(List<Props> list)
    {
        // Returns an empty string for a null or empty list; null entries are skipped without
        // leaving an empty '|' slot.
        string str = string.Empty;
        if (list == null)
        {
            return string.Empty;
        }

        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] == null)
            {
                continue;
            }
            if (str != string.Empty)
            {
                str += "|";
            }
            // Non-equipment is written as "template,stack,quality", which InitHadProps recognises
            // because it contains no '#'.
            if (list[i].iBigType != EPropType.Equipment)//不是装备
            {
                str += string.Format("{0},{1},{2}", list[i].iTempleteId, list[i].iCurrStack, list[i].Quality);
                continue;
            }
            // Equipment is appended without the "|" prefix being doubled, since the separator was
            // already added above.
            str = string.Format("{0}{1}", str, GenerateEquipmentString(list[i]));
        }
        return str;
    }
    /// <summary>
    /// 保存当前所携带的装备
    /// </summary>
    private static void SaveEquipPropList()
    {        
        // Nothing is written when the array is null or empty, so the previously saved list stays
        // in PlayerPrefs.
        if (curr_equip_prop != null && curr_equip_prop.Length > 0)
        {
            string str_list = string.Empty;
            for (int i = 0; i < curr_equip_prop.Length; i++)
            {
                if (str_list != string.Empty)
                {
                    str_list += "|";
                }
                str_list = string.Format("{0}{1}", str_list, curr_equip_prop[i]);
            }

            PlayerPrefs.SetString(RecordId.EQUIP_PROP_STATE, str_list);
        }
    }
    /// <summary>
    /// Returns the live array, so changes made through it are what SaveEquipPropList writes.
    /// </summary>
    public static int[] GetCurrEquipPropList()
    {
        return curr_equip_prop;
    }
    public static void SetCurrEquipPropList(int index, int value)
    {
        // An index at or past the array length is ignored.
        if (curr_equip_prop.Length > index)
        {
            curr_equip_prop[index] = value;
        }
    }
    /// <summary>
	/// 根据玩家的装备列表生成装备信息代码
    /// </summary>
    /// <param name="equipment">装备</param>
    /// <returns>生成的代码</returns>
    public static string GenerateEquipmentString(Props equipment)
    {
		// Produces five '#'-separated sections, e.g. "1001,3,2,0#1,2#5,120#7,30@8,15#9,40" for
		// template 1001 at strengthen level 3 and quality 2.
		string str = string.Format("{0},{1},{2},{3}", equipment.iTempleteId, equipment.StrengthenLevel, equipment.Quality, equipment.isNewHarvest? 1: 0);
        string str_data = string.Empty;
        str = string.Format("{0}#{1},{2}", str, equipment.iRemouldAssistAttrIndex, equipment.iRemouldTime);
        if (equipment.mainAttr != null)
        {
            for (int i = 0; i < equipment.mainAttr.Length; i++)
            {
                if (str_data != string.Empty)
                {
                    str_data += "@";
                }
                str_data += string.Format("{0},{1}", (int)equipment.mainAttr[i].Type, equipment.mainAttr[i].iValue);
            }
        }
        // The section is written even when empty, so the parser can always index sections 2 to 4
        // by position.
        str = string.Format("{0}#{1}", str, str_data);
        str_data = string.Empty;
        if (equipment.assistAttr != null && equipment.assistAttr.Length > 0)
        {
            for (int i = 0; i < equipment.assistAttr.Length; i++)
            {
                if (str_data != string.Empty)
                {
                    str_data += "@";
                }
                str_data += string.Format("{0},{1}", (int)equipment.assistAttr[i].Type, equipment.assistAttr[i].iValue);
            }
        }
        str = string.Format("{0}#{1}", str, str_data);
        str_data = string.Empty;
        // Without an enchant the last section is empty, leaving a trailing '#'.
        if (equipment.enchantAttr != null)
        {
            str_data = string.Format("{0},{1}", (int)equipment.enchantAttr.Type, equipment.enchantAttr.iValue);
        }
        str = string.Format("{0}#{1}", str, str_data);
        return str;
    }

	/// <summary>
	/// 取得道具名字和图标 
	/// </summary>
	/// <param name="iTempleteId"></param>
	/// <param name="name"></param>
	/// <param name="icon"></param>
	public static void GetWaresAttr(int iTempleteId, ref string name, ref string icon)
	{
		// When the template is unknown, name and icon keep the values the caller passed in.
		if (allBaseProps.ContainsKey(iTempleteId))
		{
			BaseProps Props = allBaseProps[iTempleteId];
			name = Props.strName;
			icon = Props.strIcon;
		}
	}

    /// <summary>
    /// 获取玩家剩余的可用行囊空间
    /// </summary>
    /// <returns>剩余空间</returns>
	public static int GetSurplusPackageCount()
	{
		// Free slots are counted against both lists, e.g. 42 slots with 30 owned and 5 picked-up
		// items leaves 7.
		return CURR_BAG_COUNT - myProps.Count - toAddProps.Count;
	}
    /// <summary>
    /// 获取某一道具的数量
    /// </summary>
    /// <param name="templete">道具ID</param>
    /// <returns>数量</returns>
    public static int GetPropsCount(int templete)
    {
        // Ids 1 to 999 are read from the player record for the three currencies switched on here;
        // any other id, including PROP_ACHIEVEMENT, falls through to the bag count.
        if (templete < 1000 && templete > 0)
        {
            switch (templete)
            {
                case PROP_DIAMOND:
                    {
                        return PlayerManager.currRecord.Diamond;
                    }
                case PROP_GOLD:
                    {
                        return PlayerManager.currRecord.Gold;
                    }
                case RPOP_EXP:
                    {
                        return PlayerManager.currPlayer.CurExperience;
                    }
            }
        }
        // A template the player has never had returns 0.
        if (propsCount.ContainsKey(templete))
        {
            return propsCount[templete];
        }
        return 0;
    }
    #endregion
//======================================================================================
	#region 从.Dat文件生成道具基础属性
    public void LoadBasePropsFromDat()
	{
		// The attribute and cost tables are loaded first; the templates themselves are read last.
		LoadMainAttrFromeDat();
		LoadAssistAttrFromeDat();
		LoadStrengthenAffectFromeDat();
		LoadStrengthenConsumeFromeDat();
		LoadStrengthenSuccessRateFromeDat();
		LoadEnchantAffectFromeDat();
		LoadEnchantEvaluationFromeDat();
		LoadRemouldConsumeFromeDat();
        allBaseProps.Clear();
        FileIO pFile = new FileIO("ti_wupin.dat", true);	//加载加密文件
        if(pFile.CheckFile())
        {
			try {
				// Each file starts with a record count stored as a short, followed by that many
				// fixed-layout records read field by field in this order.
				int nCount = pFile.GetShort();
                Debug.Log("ti_wupin = " + nCount);
	            for (int i = 0; i < nCount; i++)
	            {
	                BaseProps pProps = new BaseProps();
	                pProps.iTempleteId = pFile.GetInt();
	                pProps.strName = pFile.GetString();
	                // Icon and model are stored as resource ids and turned into names through
	                // Resource.GetResourceName.
	                pProps.strIcon = Resource.GetResourceName(pFile.GetInt());
					pProps.strModel = Resource.GetResourceName(pFile.GetInt());
	                pProps.iBigType = pFile.GetByte();
	                pProps.iSmallType = pFile.GetByte();
	                pProps.iLevel = pFile.GetShort();
	                pProps.iQuality = pFile.GetByte();
	                pProps.iChapter = pFile.GetInt();
	                pProps.iMode = pFile.GetByte();
	                // A stored max stack of 0 or below is raised to 1, so an item always takes at
	                // least one per slot.
	                pProps.iMaxStack = Mathf.Max(1, pFile.GetShort());
	                pProps.sellType = (EComsumeType)pFile.GetByte();
	                pProps.iSellValue = pFile.GetInt();
                    //--------------------------------------------------------
					//基础数据一定有一个主属性
					pProps.InitMainAttr(pFile.GetString());

					//基础数据不一定有附属属性
					pProps.InitNecessaryAssistAttr(pFile.GetString());
                    pProps.iRandomAssistAttrCount = pFile.GetShort();
					pProps.iFirParm = pFile.GetInt();
                    pProps.iSecParm = pFile.GetString();
	                pProps.strDes = pFile.GetString();
	                // A duplicate template id makes Add throw, which ends the loop; records
	                // already read stay loaded.
	                allBaseProps.Add(pProps.iTempleteId, pProps);
	            }
			}catch(System.Exception e){
                // Any read error is only logged, leaving a partly filled table rather than
                // stopping startup.
                Debug.Log(e.ToString());
            }			
            // The file is closed only when CheckFile succeeded, since nothing was opened
            // otherwise.
            pFile.Close();
        }
    }
	private void LoadMainAttrFromeDat()
	{
		allMainAttr.Clear();
		FileIO pFile = new FileIO("ti_wupin_shuxing.dat", true);	//加载加密文件
		if (pFile.CheckFile())
		{
			try {
				int nCount = pFile.GetShort();
                Debug.Log("ti_wupin_shuxing = " + nCount);
				for (int i = 0; i < nCount; ++i)
				{
					int nid = pFile.GetInt();
					AttrValueRange var = new AttrValueRange();
					var.Type = (EnumAttrType)pFile.GetShort();
					var.iMinValue = pFile.GetInt();
					var.iMaxValue = pFile.GetInt();
					// A duplicate id throws and stops loading the remaining records.
					allMainAttr.Add(nid, var);
				}
			}catch(System.Exception e){
                Debug.Log(e.ToString());
            }
			pFile.Close();
		}
	}
    /// <summary>
    /// 初始化背包可用页面的解锁费用
    /// </summary>
    /// <param name="consume">描述信息</param>
    public static void InitUnlockPackageConsume(string consume)
    {
        // Entries are "pageId,type,value" separated by '|', optionally followed by "#1" when the
        // page can be unlocked by watching a video.
        if (consume == null || consume == "-1")
        {
            return;
        }
        string[] consume_detail = consume.Split('|');
        if (consume_detail == null || consume_detail.Length < 1)
        {
            return;
        }
        string[] data = null;
        for (int i = 0; i < consume_detail.Length; i++)
        {
            try
            {
                UnlockPackageConsume con = new UnlockPackageConsume();
                data = consume_detail[i].Split('#');
                if (data.Length > 1)
                {
                    // Only the exact text "1" turns video unlocking on; any other flag leaves it
                    // off.
                    con.playVideoToUnlock = data[1].Equals("1");
                }
                data = data[0].Split(',');
                con.iId = int.Parse(data[0]);
                con.Type = int.Parse(data[1]);
                con.iValue = int.Parse(data[2]);
                unLockPackageConsume.Add(con);
            }
            catch (UnityException)
            {
                continue;
            }
        }
    }
    public static void HanleUnlockPackage()
    {
        // Adds one page and its slots, e.g. 2 pages of 21 become 3 pages and 63 slots; the change
        // is persisted by the next full SaveHadProp.
        CURR_PAGE_COUNT++;
        CURR_BAG_COUNT += PROPS_COUNT_PER_PAGE;
        if (unlockPackage != null)
        {
            unlockPackage();
        }
    }
    public static void GetUnlockPackageConsum(ref int type, ref int value, ref bool videoToUnlock)
    {
        for (int i = 0; i < unLockPackageConsume.Count; i++)
        {
            // Looks for the cost of the next page, so with 2 pages open the row with id 3 is used;
            // with no match the ref values are left untouched.
            if (unLockPackageConsume[i].iId == CURR_PAGE_COUNT + 1)
            {
                type = unLockPackageConsume[i].Type;
                value = unLockPackageConsume[i].iValue;
                videoToUnlock = unLockPackageConsume[i].playVideoToUnlock;
                break;
            }
        }
    }
	private void LoadAssistAttrFromeDat()
	{
		allChapterAssistAttr.Clear();
		FileIO pFile = new FileIO("ti_fuzu_shuxing.dat", true);	//加载加密文件
		if (pFile.CheckFile())
		{
			try {
				int nCount = pFile.GetShort();
                Debug.Log("ti_fuzu_shuxing = " + nCount);
				for (int i = 0; i < nCount; ++i)
				{
					int nid = pFile.GetInt();
					int nByte = pFile.GetByte();
					// Combines the id and byte into one long key, so several ranges for the same
					// id but different byte values stay apart.
					long nkey = ((long)nid << 32) + nByte;
					AttrValueRange var = new AttrValueRange();
					var.Type = (EnumAttrType)pFile.GetShort();
					var.iMinValue = pFile.GetInt();
					var.iMaxValue = pFile.GetInt();
					// Rows sharing a key are collected into one list of candidate ranges.
					if (!allChapterAssistAttr.ContainsKey(nkey)){
						allChapterAssistAttr.Add(nkey, new List<AttrValueRange>());
					}
					allChapterAssistAttr[nkey].Add(var);
				}
			}catch(System.Exception e){
                Debug.Log(e.ToString());
            }
			pFile.Close();
		}
	}
	private void LoadStrengthenAffectFromeDat()
	{
		allStrengthenAffect.Clear();
		FileIO pFile = new FileIO("ti_qianghua_xiaoguo.dat", true);	//加载加密文件
		if (pFile.CheckFile())
		{
			try {
				int nCount = pFile.GetShort();
                Debug.Log("ti_qianghua_xiaoguo = " + nCount);
				for (int i = 0; i < nCount; ++i)
				{
					int nid = pFile.GetInt();
					int nbyte = pFile.GetByte();
					EnumAttrType addType = (EnumAttrType)pFile.GetShort();
					int val = pFile.GetInt();
					// Same composite key layout as the assist attribute table.
					long nkey = ((long)nid << 32) + nbyte;
					if (!allStrengthenAffect.ContainsKey(nkey)){
						allStrengthenAffect.Add(nkey, new Dictionary<EnumAttrType,int>());
					}
					// Each key may list a given attribute type once; a repeated type throws and
					// ends the load.
					allStrengthenAffect[nkey].Add(addType, val);
				}				
			}catch(System.Exception e){
                Debug.Log(e.ToString());
            }
			pFile.Close();
		}
	}
	private void LoadStrengthenSuccessRateFromeDat()
	{
		allStrengthenSuccessRate.Clear();
		FileIO pFile = new FileIO("ti_qianghua_chenggonglv.dat", true);	//加载加密文件
		if (pFile.CheckFile())
		{
			try {
				int nCount = pFile.GetShort();
                Debug.Log("ti_qianghua_chenggonglv = " + nCount);
				for (int i = 0; i < nCount; ++i)
				{
					StrengthenSuccessRate var = new StrengthenSuccessRate();
					var.iMainChapter = pFile.GetInt();
					var.iAdditionChapter = pFile.GetInt();
					var.iInitRealRate = pFile.GetInt();
					var.iInitShowRate = pFile.GetInt();
					var.iBeginRedLevel = pFile.GetInt();
					var.iRedRealRate = pFile.GetInt();
					var.iRedShowRate = pFile.GetInt();
					// Rows are grouped by main chapter; several rows may exist for one chapter
					// with different addition chapters.
					if (!allStrengthenSuccessRate.ContainsKey(var.iMainChapter)){
						allStrengthenSuccessRate.Add(var.iMainChapter, new List<StrengthenSuccessRate>());
					}
					allStrengthenSuccessRate[var.iMainChapter].Add(var);
				}
			}catch(System.Exception e){
                Debug.Log(e.ToString());
            }
			pFile.Close();
		}
	}
	private void LoadStrengthenConsumeFromeDat()
	{
		allStrengthenConsume.Clear();
		FileIO pFile = new FileIO("ti_qianghua_xiaohao.dat", true);	//加载加密文件
		if (pFile.CheckFile())
		{
			try {
				int nCount = pFile.GetShort();
                Debug.Log("ti_qianghua_xiaohao = " + nCount);
				for (int i = 0; i < nCount; ++i)
				{
					StrengthenConsume var = new StrengthenConsume();
					var.iMainChapter = pFile.GetInt();
					var.iCurrStrengthenLevel = pFile.GetShort();
					var.comsumeType = (EComsumeType)pFile.GetByte();
					var.iConsumeValue = pFile.GetInt();
					// Cost rows of a chapter are kept in file order; CheckStrengthenConsume takes
					// the first row with the matching level.
					if (!allStrengthenConsume.ContainsKey(var.iMainChapter)){
						allStrengthenConsume.Add(var.iMainChapter, new List<StrengthenConsume>());
					}
					allStrengthenConsume[var.iMainChapter].Add(var);
				}
			}catch(System.Exception e){
                Debug.Log(e.ToString());
            }
			pFile.Close();
		}
	}
	private void LoadEnchantAffectFromeDat()
	{
		allEnchantAffect.Clear();
		FileIO pFile = new FileIO("ti_fumo_xiaoguo.dat", true);	//加载加密文件
		if (pFile.CheckFile())
		{
			try {
				int nCount = pFile.GetShort();
                Debug.Log("ti_fumo_xiaoguo = " + nCount);
				for (int i = 0; i < nCount; ++i)
				{
					int nid = pFile.GetInt();
					int nByte = pFile.GetByte();
					// Key layout matches the one GetEnchantValueRange builds from the value
					// chapter and the item mode.
					long nkey = ((long)nid << 32) + nByte;
					AttrValueRange var = new AttrValueRange();
					var.Type = (EnumAttrType)pFile.GetShort();
					var.iMinValue = pFile.GetInt();
					var.iMaxValue = pFile.GetInt();
					if (!allEnchantAffect.ContainsKey(nkey)){
						allEnchantAffect.Add(nkey, new List<AttrValueRange>());
					}
					allEnchantAffect[nkey].Add(var);
				}				
			}catch(System.Exception e){
                Debug.Log(e.ToString());
            }
			pFile.Close();
		}
	}
	private void LoadEnchantEvaluationFromeDat()
	{
		allEnchantEvaluation.Clear();
		FileIO pFile = new FileIO("ti_fumo_quzhi.dat", true);	//加载加密文件
		if (pFile.CheckFile())
		{
			try {
				int nCount = pFile.GetShort();
                Debug.Log("ti_fumo_quzhi = " + nCount);
				for (int i = 0; i < nCount; ++i)
				{
					EnchantEvaluation var = new EnchantEvaluation();
					var.iLevel = pFile.GetShort();
					var.iEquipmentChapter = pFile.GetInt();
					var.iValueChapter = pFile.GetInt();
					// Rows are grouped by enchant level and searched by equipment chapter.
					if (!allEnchantEvaluation.ContainsKey(var.iLevel)){
						allEnchantEvaluation.Add(var.iLevel, new List<EnchantEvaluation>());
					}
					allEnchantEvaluation[var.iLevel].Add(var);
				}
			}catch(System.Exception e){
                Debug.Log(e.ToString());
            }
			pFile.Close();
		}
	}
    private void LoadRemouldConsumeFromeDat()
    {
        allRemouldConsume.Clear();
        FileIO pFile = new FileIO("ti_gaizao_xiaohao.dat", true);	//加载加密文件
        if (pFile.CheckFile())
        {
			try {
				int nCount = pFile.GetShort();
                Debug.Log("ti_gaizao_xiaohao = " + nCount);
				for (int i = 0; i < nCount; ++i)
				{
					RemouldConsume var = new RemouldConsume();
					var.iChpater = pFile.GetInt();
					var.comsumeType = (EComsumeType)pFile.GetByte();
					var.iOrigion = pFile.GetInt();
					var.iIncrease = pFile.GetInt();
					// One row per chapter; a duplicate chapter throws and ends the load.
					allRemouldConsume.Add(var.iChpater, var);
				}
            }catch(System.Exception e){
                Debug.Log(e.ToString());
            }
            pFile.Close();
        }
    }
    public AttrValueRange GetMainAttr(int id)
    {
        if (allMainAttr.ContainsKey(id))
        {
            return allMainAttr[id];
        }
        return null;
    }
    public static List<AttrValueRange> GetChapterAssistAttr(long chapter_id)
    {
        if (allChapterAssistAttr.ContainsKey(chapter_id))
        {
            // Returns a new list holding the same range objects, so callers can reorder or remove
            // entries without touching the table; null when the key is missing.
            List<AttrValueRange> list = new List<AttrValueRange>();
            list.AddRange(allChapterAssistAttr[chapter_id]);
            return list;
        }
        return null;
    }
	/// <summary>
	/// Merges the enchant options offered by all material items into one list of candidates and
	/// adds each material's iFirParm to consume; null materials and materials without an enchant
	/// list add neither.
	/// </summary>
	public static List<EnchantAffect> CheckEnchantEuipment(Props main, Props[] enchants, ref int consume)
	{
		List<EnchantAffect> result = new List<EnchantAffect>();
		Dictionary<EnumAttrType, int> dicRealEnchantIndex = new Dictionary<EnumAttrType, int>();
		int index = 0;
		for (int i = 0; i < enchants.Length; i++)
		{
			if (enchants[i] == null)
			{
				continue;
			}
			if (enchants[i].enchantList == null)
			{
				continue;
			}
			consume += enchants[i].iFirParm;
			for (int j = 0; j < enchants[i].enchantList.Length; j++)
			{
				if (!dicRealEnchantIndex.ContainsKey(enchants[i].enchantList[j]))
				{//首次出现
					// The value stored is the index the new entry gets in result, because the
					// dictionary and result grow together.
					dicRealEnchantIndex.Add(enchants[i].enchantList[j], dicRealEnchantIndex.Count);
					EnchantAffect affect = new EnchantAffect();
					affect.Type = enchants[i].enchantList[j];
					affect.iRealRate = enchants[i].enchantRealRate[j];
					affect.iShowRate = enchants[i].enchantShowRate[j];
					affect.iLevel = enchants[i].enchantLevel[j];
					result.Add(affect);
				}
				else
				{//增加附魔机率
					// A type offered by several materials keeps one entry: its rates are summed
					// and the highest level wins, e.g. rates 200 and 150 give 350.
					index = dicRealEnchantIndex[enchants[i].enchantList[j]];
					result[index].iRealRate += enchants[i].enchantRealRate[j];
					result[index].iShowRate += enchants[i].enchantShowRate[j];
					if(result[index].iLevel < enchants[i].enchantLevel[j])
					{
						result[index].iLevel = enchants[i].enchantLevel[j];
					}
				}
			}
		}
		dicRealEnchantIndex.Clear();
		for (int i = 0; i < result.Count; i++)
		{
			// Each candidate gets its value range from the main item's chapter and mode; it is
			// null when no table row matches.
			result[i].ValueRange = GetEnchantValueRange(main, result[i].Type, result[i].iLevel);

		}
		return result;
	}
	/// <summary>
	/// Rolls through the candidates in order and applies at most one enchant, replacing any
	/// existing one; returns false when none succeeds.
	/// </summary>
	public static bool EnchantEquipment(ref Props main, List<EnchantAffect> enchants)
	{
		int nRandom = 0;
		int nLeve = 100;
		Dictionary<EnumAttrType, int> dicRandomAttrRange = new Dictionary<EnumAttrType, int>();
		if (main.enchantAttr != null)
		{
			// The old enchant's value is stored negated, so applying the map removes it from the
			// player's attributes before the new one is added.
			dicRandomAttrRange.Add(main.enchantAttr.Type, -main.enchantAttr.iValue);
		}
		for (int i = 0; i < enchants.Count; i++)
		{
			// Each roll draws from 0 to the remaining budget inclusive and then shrinks the
			// budget, so later candidates tend to get smaller draws.
			nRandom = Random.Range(0, nLeve+1);
			nLeve -= nRandom;
			// Succeeds when the draw is at most a tenth of iRealRate, e.g. a rate of 300 succeeds
			// on draws 0 to 30.
			if (nRandom <= enchants[i].iRealRate * 0.1f)
			{
				main.enchantAttr = new Attr(enchants[i].Type, enchants[i].RandomValue);
				if (dicRandomAttrRange.ContainsKey(enchants[i].Type))
				{
					// If the new enchant has the same type as the old one, the map ends up holding
					// only the difference between the two values.
					dicRandomAttrRange[enchants[i].Type] += main.enchantAttr.iValue;
				}
				else
				{
					dicRandomAttrRange.Add(enchants[i].Type, main.enchantAttr.iValue);
				}
				//附魔后要重新计算玩家属性
				foreach (KeyValuePair<EnumAttrType, int> pair in dicRandomAttrRange)
				{
					// Applies every difference to the current player and then refreshes the fight
					// attributes so the change takes effect.
					PlayerManager.ModifyPlayerAttrByAdd(pair.Key, pair.Value, ref PlayerManager.currPlayer);
				}
				Control.playerManager.CopyAttrToFightAttr();
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Finds the evaluation row for the item's chapter at the given level, then looks up that value
	/// chapter combined with the item mode and returns the range for the attribute type.
	/// </summary>
	private static AttrValueRange GetEnchantValueRange(Props main, EnumAttrType attr, int level)
	{
		if (!allEnchantEvaluation.ContainsKey(level))
		{
			return null;
		}
		foreach (EnchantEvaluation scope in allEnchantEvaluation[level])
		{
			if (scope.iEquipmentChapter == main.iChapter)
			{
				long nKey = ((long)scope.iValueChapter << 32) + main.iMode;
				if (!allEnchantAffect.ContainsKey(nKey))
				{
					// The first row matching the equipment chapter decides the result; later rows
					// for the same chapter are not tried.
					return null;
				}
				foreach (AttrValueRange var in allEnchantAffect[nKey])
				{
					if (var.Type == attr)
					{
						return var;
					}
				}
			}
		}
		return null;
	}
	/// <summary>
	/// Rolls the success chance first; only on success and when a gain table exists for the item
	/// does it add the per-level gains and raise StrengthenLevel by one.
	/// </summary>
	public static bool StrengthenEquipment(ref Props main, StrengthenSuccessRate rate)
	{
		if (main == null || rate == null)
		{
			return false;
		}
		// RealRate is compared in thousandths, so a rate of 500 passes for about half of the
		// draws.
		if (Random.value > rate.RealRate(main.StrengthenLevel) * 0.001f)
		{
			return false;
		}
		if (allStrengthenAffect.ContainsKey(main.iChapterRefid))
		{
			Dictionary<EnumAttrType, int> dicStrengthenAffect = allStrengthenAffect[main.iChapterRefid];
			if (main.mainAttr != null)
			{
				foreach (Attr pair in main.mainAttr)
				{
					if (!dicStrengthenAffect.ContainsKey(pair.Type))
					{
						continue;
					}
					// Gains are added to the existing Attr objects in place; attributes whose type
					// has no entry are left unchanged.
					pair.iValue += dicStrengthenAffect[pair.Type];
				}
			}
			if (main.assistAttr != null)
			{
				foreach (Attr pair in main.assistAttr)
				{
					if (!dicStrengthenAffect.ContainsKey(pair.Type))
					{
						continue;
					}
					pair.iValue += dicStrengthenAffect[pair.Type];
				}
			}
			main.StrengthenLevel++;
			return true;
		}
		return false;
	}
    /// <summary>
    /// Fills type and value with the cost of the next strengthen level, e.g. level 3 looks for the
    /// row with level 4, and returns the success-rate row matching the material's chapter.
    /// </summary>
    public static StrengthenSuccessRate CheckStrengthenConsume(Props equipment, Props addition, ref byte type, ref int value)
	{
		if (equipment == null)
		{
			return null;
		}
		if (allStrengthenConsume.ContainsKey(equipment.iChapter))
		{
			List<StrengthenConsume> list = allStrengthenConsume[equipment.iChapter];
			foreach (StrengthenConsume consume in list)
			{
				// When no cost row matches, type and value keep the caller's values.
				if (consume.iCurrStrengthenLevel == equipment.StrengthenLevel + 1)
				{
					type = (byte)consume.comsumeType;
					value = consume.iConsumeValue;
					break;
				}
			}
		}
		if (!allStrengthenSuccessRate.ContainsKey(equipment.iChapter))
		{
			return null;
		}
		List<StrengthenSuccessRate> listRate = allStrengthenSuccessRate[equipment.iChapter];
		foreach (StrengthenSuccessRate successRate in listRate)
		{
			// The first rate row whose addition chapter equals the material's chapter is returned;
			// null when there is none.
			if (successRate.iAdditionChapter == addition.iChapter)
			{
				return successRate;
			}
		}
		return null;
	}
	public static void CheckRemouldConsume(Props equipment, ref byte type, ref int value)
	{
		if (equipment == null)
		{
			return;
		}
		if (!allRemouldConsume.ContainsKey(equipment.iChapter))
		{
			return;
		}
		RemouldConsume consume = allRemouldConsume[equipment.iChapter];
		type = (byte)consume.comsumeType;
		// Cost grows linearly with the number of earlier remoulds, e.g. 100 + 50 * 3 = 250 after
		// three remoulds.
		value = consume.iOrigion + consume.iIncrease * equipment.iRemouldTime;
	}
	/// <summary>
	/// Replaces one assist attribute with a random range from the item's chapter pool and counts
	/// the remould; an index outside the assist array or an empty pool leaves the item unchanged.
	/// </summary>
	public static void RemouldEquipment(ref Props equipment, int index)
	{
		if (equipment.assistAttr == null || equipment.assistAttr.Length <= index)
		{
			return;
		}
		List<AttrValueRange> chapterAssistAttr = GetChapterAssistAttr(equipment.iChapterRefid);
		if (chapterAssistAttr == null || chapterAssistAttr.Count < 1)
		{
			return;
		}
		// Int Random.Range excludes its upper bound, so every pool entry can be chosen.
		int randomIndex = Random.Range(0, chapterAssistAttr.Count);
		AttrValueRange range = chapterAssistAttr[randomIndex];
		equipment.iRemouldTime++;
		equipment.iRemouldAssistAttrIndex = index;
		equipment.assistAttr[index] = new Attr(range.Type, range.RandomValue);
		// A freshly rolled attribute carries no strengthen bonus, so for an item already
		// strengthened the bonus is added back below.
		if (equipment.StrengthenLevel == 0 || !allStrengthenAffect.ContainsKey(equipment.iChapterRefid))
		{
			return;
		}
		if (!allStrengthenAffect[equipment.iChapterRefid].ContainsKey(range.Type))
		{
			return;
		}
		// Adds level times the per-level gain, e.g. level 4 with a gain of 10 adds 40.
		equipment.assistAttr[index].iValue += equipment.StrengthenLevel * allStrengthenAffect[equipment.iChapterRefid][range.Type];
	}
    #endregion
//======================================================================================
    public static Props CreateProps(int templeId, int num = 1, bool record = false)
    {
        // Returns null for an unknown template; the stack is set to num as given, and splitting a
        // stack above iMaxStack is left to AddPropsToList.
        if (allBaseProps.ContainsKey(templeId))
        {

            Props prop = new Props(allBaseProps[templeId], num, record);
			prop.iCurrStack = num;
			// Items created while in a dungeon are marked as picked up, which sends them to
			// toAddProps when granted.
			prop.isNewHarvest = PlayerManager.IsInFuben;
            return prop;
        }
        return null;
    }
	/// <summary>
	/// Convenience overload that builds the item from its template and grants it; returns null and
	/// grants nothing for an unknown template.
	/// </summary>
	public static Props HandleGetProps(int templeteid, int count, bool is_new, string name = "")
	{
		Props prop = CreateProps(templeteid, count);
		if (prop != null)
		{
			HandleGetProps(prop, is_new, name);
		}
		return prop;
	}
	// 道具离开背包: 从计数中减去(装备读档、卸下时不计数, 故可能没有)
	private static void UncountProps(Props prop)
	{
		// The key is left in place even when the count reaches zero.
		if (propsCount.ContainsKey(prop.iTempleteId))
			propsCount[prop.iTempleteId] -= prop.iCurrStack;
	}
	/// <summary>
	/// Appends the item as one entry with no stacking or capacity check and adds its stack to
	/// propsCount; null is ignored.
	/// </summary>
	public static void AddPropsWithoutCompute(ref List<Props> prop_list, Props prop)
	{
		if (prop == null)
		{
			return;
		}
		prop_list.Add(prop);
		if (propsCount.ContainsKey(prop.iTempleteId))
		{
			propsCount[prop.iTempleteId] += prop.iCurrStack;				
		}
		else
		{
			propsCount.Add(prop.iTempleteId, prop.iCurrStack);				
		}
		if (onGetProps != null)
		{
			onGetProps(prop, prop.iCurrStack);
		}
	}
	/// <summary>
	/// Removes the item from whichever list holds it, checking the picked-up list first; onDSProps
	/// fires even if neither list held it.
	/// </summary>
	public static void DelProp(Props props)
	{
		if (toAddProps.Contains(props))
		{
			toAddProps.Remove(props);
		}
		else if (myProps.Contains(props))
		{
			myProps.Remove(props);
		}
		if (onDSProps != null)
		{
			onDSProps(props);
		}
	}
	/// <summary>
	/// Puts the previous item back in the bag unless it is equipped, then consumes one unit of goal
	/// and returns the single item to work with.
	/// </summary>
	public static Props HandleEnchantOrGildPropsChange(Props origion, Props goal)
	{
		if (origion != null && !origion.hadEquipment)
		{
			HandleGetProps(origion, false);
		}
		// A single-unit stack is taken out of the bag and returned itself.
		if (goal.iCurrStack == 1)
		{
            DelProp(goal);
			return goal;
		}
		// For a larger stack one unit is removed and a new single item of the same template is
		// returned with the icon and picked-up flag copied over.
		goal.iCurrStack--;
        if (onUseProps != null)
        {
            onUseProps(goal.iTempleteId, 1);
        }
        Props copy = CreateProps(goal.iTempleteId);
		copy.icon = goal.icon;
		copy.isNewHarvest = goal.isNewHarvest;
        return copy;
	}
	/// <summary>
	/// Returns an unequipped item to the list matching its picked-up flag without stacking,
	/// capacity checks or a propsCount change.
	/// </summary>
	public static void HandleDemountEquipment(Props prop)
	{
		prop.hadEquipment = false;
		if (prop.isNewHarvest)
		{
			toAddProps.Add(prop);
		}
		else
		{
			myProps.Add(prop);
		}
		if (onGetProps != null)
		{
			onGetProps(prop, prop.iCurrStack);
		}
	}
	/// <summary>
	/// Routes currency ids to the player record and everything else into the bag, then checks
	/// mission and achievement conditions for new items.
	/// </summary>
	public static void HandleGetProps(Props prop, bool is_new, string name = "")
	{
        int multi_count = prop.iCurrStack;
		prop.isNew = is_new;
        // Ids below 1000 that match none of the four cases are ignored.
        if (prop.iTempleteId < 1000) //分别处理金币钻石道具
        {
            #region 添加钻石金币等
            switch (prop.iTempleteId)
            {
                case PROP_DIAMOND:
                    {
                        PlayerManager.currRecord.ModifyDiamond(prop.iCurrStack, name);
                        break;
                    }
                case PROP_GOLD:
                    {
                        PlayerManager.currRecord.ModifyGold(prop.iCurrStack, name, true);
                        break;
                    }
                case RPOP_EXP:
                    {
                        Control.playerManager.ModifyExp(prop.iCurrStack, false);
                        break;
                    }
				case PROP_ACHIEVEMENT:
					{
						PlayerManager.currRecord.Achievement += prop.iCurrStack;
						break;
					}
                default:
                    break;
            }
            #endregion
        }
        else//其他道具、装备
        {
            // Ensures the count key exists because AddPropsToList updates it with the indexer.
            if (!propsCount.ContainsKey(prop.iTempleteId))
            {
                propsCount.Add(prop.iTempleteId, 0);
            }
            List<Props> list;
			// Picked-up items go to the temporary list so BackToTown can later keep or drop them.
			if (!prop.isNewHarvest)
            {
                list = myProps;
            }
            else
            {
                list = toAddProps;
            }
            // The mission check below uses the number actually added, which can be less than the
            // amount granted when the bag is full.
            multi_count = AddPropsToList(ref list, ref prop);
            if (is_new)
            {//是新获得的道具，判断是否符合达成任务获得物品
                RewardManager.CheckMissionCondition(TaskType.EGetProps, prop.iTempleteId.ToString(), multi_count);
				// Golden-quality equipment also counts towards its achievement, once per grant.
				if (prop.iBigType == EPropType.Equipment && prop.Quality >= (int)EPropQuality.Gold)
				{
					RewardManager.CheckAchieveMiisionCondition(AchievementType.EGetGoldenEquipment, 1, prop.iTempleteId);
				}
            }
        }
	}
    #region 添加道具至行囊
    /// <summary>
    /// 将道具添加到行囊中
    /// </summary>
    /// <param name="prop_list">储存道具的列表</param>
    /// <param name="prop">要添加的道具</param>
    /// <returns>实际添加的数量</returns>
    private static int AddPropsToList(ref List<Props> prop_list, ref Props prop)
    {
        // First tops up existing stacks of the same template and quality in this list, then opens
        // new slots while the bag has room.
        int space = 0;
        int fact_count = 0;
        foreach (Props item in prop_list)
        {
            if (item.iMaxStack <= 1)
            {
                continue;
            }
            if (item.iTempleteId != prop.iTempleteId)
            {
                continue;
            }
            if (item.iCurrStack == item.iMaxStack)
            {
                continue;
            }
			if(item.Quality != prop.Quality)
			{
				continue;
			}
            // Example: max 20, an existing stack of 15 and 30 incoming fills it to 20 and leaves
            // 15 to place in new slots.
            space = item.iMaxStack - item.iCurrStack;
            if (space >= prop.iCurrStack)
            {
                item.iCurrStack += prop.iCurrStack;
				if (!item.isNew)
				{
					item.isNew = prop.isNew;
				}
                fact_count += prop.iCurrStack;
                prop.iCurrStack = 0;
                break;
            }
            else
            {
                prop.iCurrStack -= space;
                item.iCurrStack += space;
                fact_count += space;
				if (!item.isNew)
				{
					item.isNew = prop.isNew;
				}
            }
        }
        // Everything fit into existing stacks, so no new slot is used.
        if (prop.iCurrStack <= 0)
        {
            if (onGetProps != null)
            {
                onGetProps(prop, fact_count);
            }
            propsCount[prop.iTempleteId] += fact_count;
            return fact_count;
        }
        bool has_add = false;        
        // Free slots are counted across both lists, even though only prop_list receives items.
        while (myProps.Count + toAddProps.Count < CURR_BAG_COUNT)
        {
            if (prop.iMaxStack < prop.iCurrStack)
            {
                // An amount above the max stack is split into full new stacks, e.g. 50 with a max
                // of 20 becomes 20 + 20 and the remaining 10 goes into the original object.
                prop_list.Add(CreateProps(prop.iTempleteId, prop.iMaxStack));
				prop_list[prop_list.Count - 1].isNew = prop.isNew;
                prop.iCurrStack -= prop.iMaxStack;
                fact_count += prop.iMaxStack;
            }
            else
            {
                // The original object becomes the last stack, holding the remainder.
                prop_list.Add(prop);
                has_add = true;
                fact_count += prop.iCurrStack;
                break;
            }
        }
        if (onGetProps != null)
        {
            onGetProps(prop, fact_count);
        }
        propsCount[prop.iTempleteId] += fact_count;
        // When the bag filled before the remainder was placed, the player is asked what to do with
        // the item; the count only includes what was added.
        if (!has_add)
        {
            ToDelProps(prop);
        }

        return fact_count;
    }
    #endregion
	#region 删除行囊道具
    public static bool IsFull
    {
        get
        {
            // Counts both lists against the current slot count.
            return myProps.Count + toAddProps.Count >= CURR_BAG_COUNT ? true : false;
        }
    }
    public static bool CheckHadEnoughProps(int id, int number, bool goto_store = true, OnUIClose ui_event = null)
    {
        // Currency checks read the player record; ids below 1000 other than these cases count as
        // enough.
        if (id < 1000)
        {
            #region 检测钻石金币等
            switch (id)
            {
                case PROP_DIAMOND:
                    {
                        if (PlayerManager.currRecord.Diamond < number)
                        {
                            // A diamond shortfall offers a trip to the store only when goto_store
                            // is set; false is returned either way.
                            if (goto_store)
                            {
                                Control.guiManager.OpenGUI(new QuestionGUI(string.Format(S._("{0}不足,是否前往购买?"), CommonTexture.EconomicName[PROP_DIAMOND]), new GoToStoreQuestion(ui_event)));
                            }
							return false;
                        }
                        break;
                    }
                case PROP_GOLD:
                    {
						if (PlayerManager.currRecord.Gold < number)
						{
							// A gold shortfall always shows a tip, regardless of goto_store.
							Control.guiManager.OpenGUI(new TipsInfoGUI(2, string.Format(S._("{0}不足!!"), CommonTexture.EconomicName[PROP_GOLD])));
							return false;
						}
                        break;
                    }
                case PROP_ACHIEVEMENT:
                    {
                        if (PlayerManager.currRecord.Achievement < number)
                        {
                            return false;
                        }
                        break;
                    }
            }
            #endregion
			return true;
        }
        // Bag items compare against the total across both lists; a template never owned is not
        // enough.
        if (propsCount.ContainsKey(id))
        {
            return propsCount[id] >= number;
        }
        return false;
    }
    public static void HandleUsePropsByTemplateId(int id, int number, string name = "", bool can_recovery = true)
    {
        // Currency ids change the player record and skip the bag, statistics and onUseProps.
        if (id < 1000)
        {
            switch (id)
            {
                case PROP_DIAMOND:
                    {
                        PlayerManager.currRecord.ModifyDiamond(-number, name);
                        break;
                    }
                case PROP_GOLD:
                    {
                        PlayerManager.currRecord.ModifyGold(-number, name, can_recovery);
                        break;
                    }
				case PROP_ACHIEVEMENT:
					{
						PlayerManager.currRecord.Achievement -= number;
						break;
					}
            }
            return;
        }
		string prop_name = string.Empty;
        int orgin_number = number;
		// In a dungeon, picked-up stacks are spent first and the owned list covers the rest.
		if (PlayerManager.IsInFuben)
		{
			UsePropsByTemplateId(id, ref prop_name, ref number, ref toAddProps);
		}
        if (number > 0)
        {
            UsePropsByTemplateId(id, ref prop_name, ref number, ref myProps);
        }
        // Statistics and onUseProps get the requested amount, and the name of the last matching
        // item found.
        Statistics.UseItem(prop_name, orgin_number);
        if (onUseProps != null)
        {
            onUseProps(id, orgin_number);
        }
    }
    private static void UsePropsByTemplateId(int id, ref string name, ref int number, ref List<Props> list)
    {
		List<Props> delList = new List<Props>();
        // Example: spending 7 from stacks of 5 and 4 removes the first stack and leaves 2 in the
        // second.
        foreach (Props item in list)
        {
            if (item.iTempleteId == id)
            {
                name = item.strName;
                if (number < item.iCurrStack)
                {
                    propsCount[id] -= number;
                    item.iCurrStack -= number;
                    number = 0;
                    break;
                }
                else
                {
                    propsCount[id] -= item.iCurrStack;
                    number -= item.iCurrStack;
					delList.Add(item);
                }
            }
        }

		// Emptied stacks are removed after the loop because removing from a list while a foreach
		// walks it throws.
		if (delList.Count > 0)
		{
			for (int i = 0; i < delList.Count; i++)
			{
				list.Remove(delList[i]);
			}
		}
		delList.Clear();
    }
    /// <summary>
    /// Looks up a picked-up item by instance id, spends number from its stack and removes it at
    /// zero; the loop returns right after the removal, so it does not continue over the changed
    /// list.
    /// </summary>
    private static bool UsePropsByRefid(int id, int number, ref List<Props> list)
    {
        foreach (Props item in toAddProps)
        {
            if (item.iId == id)
            {
                item.iCurrStack -= number;
                Statistics.UseItem(item.strName, number);
                if (onUseProps != null)
                {
                    onUseProps(item.iTempleteId, number);
                }
                if (item.iCurrStack <= 0)
                {
                    toAddProps.Remove(item);
                }
                return true;
            }
        }
        return false;
    }
    #endregion
	#region 一键出售
    /// <summary>
    /// 检测玩家行囊里能被一键出售的道具
    /// </summary>
    /// <param name="list">能被一键出售的道具列表</param>
    /// <param name="gold">返回一键出售该道具列表可得到的金币数</param>
	public static void HandleOnkeySellPropsList(ref List<Props> list, ref int gold)
	{
		// Collects unlocked equipment below golden quality from both lists and appends it to the
		// caller's list; neither the list nor gold is cleared first.
		for (int i = 0; i < myProps.Count; i++)
		{
			if (myProps[i].Lock)
			{
				continue;
			}
			if (myProps[i].iBigType != EPropType.Equipment)
			{
				continue;
			}
			if (myProps[i].Quality >= (int)EPropQuality.Gold)
			{
				continue;
			}
			list.Add(myProps[i]);
			// Sale value is per unit times the stack, e.g. 25 * 1 for a single piece of equipment.
			gold += myProps[i].SellValue * myProps[i].iCurrStack;
		}
		for (int i = 0; i < toAddProps.Count; i++)
		{
			if (toAddProps[i].Lock)
			{
				continue;
			}
			if (toAddProps[i].iBigType != EPropType.Equipment)
			{
				continue;
			}
			if (toAddProps[i].Quality >= (int)EPropQuality.Gold)
			{
				continue;
			}
			list.Add(toAddProps[i]);
			gold += toAddProps[i].SellValue * toAddProps[i].iCurrStack;
		}
	}
    /// <summary>
    /// 出售
    /// </summary>
    /// <param name="list">要出售的道具列表</param>
    public static void HandleSellOrDelProps(List<Props> list)
    {
        // Items are matched by instance id, picked-up list first, and the first match is removed
        // and uncounted.
        if (list.Count < 1)
        {
            return;
        }
        bool hadHandled = false;
		for (int i = 0; i < list.Count; i++)
		{
            hadHandled = false;
			for (int j = 0; j < toAddProps.Count; j++)
			{
				if (toAddProps[j].iId == list[i].iId)
				{
                    UncountProps(list[i]);
                    toAddProps.RemoveAt(j);
                    hadHandled = true;
					if (onDSProps != null)
					{
						onDSProps(list[i]);
					}
					break;
				}
			}
            if (hadHandled)
            {
                continue;
            }
			for (int j = 0; j < myProps.Count; j++)
			{
				if (myProps[j].iId == list[i].iId)
				{
					UncountProps(list[i]);
					myProps.RemoveAt(j);
					if (onDSProps != null)
					{
						onDSProps(list[i]);
					}
					break;
				}
			}
		}
    }
    #endregion
	#region 开启背包空间
	public static void ToDelProps(Props to_add)
	{
		// Opens a dialog offering to clear the bag or give up the item that did not fit.
		QuestionGUI gui = new QuestionGUI(S._("背包已满!!"), new ToDelPropsQuestion(to_add), false, S._("清理背包"), S._("放弃物品"));
		Control.guiManager.OpenGUI(gui);
	}
	#endregion
	#region 出门时构造
	public static List<Props> AllProps
	{
		get
		{
			// A new list on every call, owned items first and picked-up items after.
			List<Props> all = new List<Props>();
			all.AddRange(myProps);
			all.AddRange(toAddProps);
			return all;
		}
	}
	/// <summary>
	/// 拾起数据
	/// </summary>
	/// <returns></returns>
	public static List<Props> GetAllHarvest()
	{
		// Collects golden-quality pickups from the bag and from equipped slots that were picked up
		// during the run.
		List<Props> list = new List<Props>();
        for (int i = 0; i < toAddProps.Count; i++)
        {
            if (toAddProps[i].Quality >= (int)EPropQuality.Gold)
            {
                list.Add(toAddProps[i]);
            }
        }
		for (int i = 0; i < PlayerManager.Equipment.Length; i++)
		{
			if (PlayerManager.Equipment[i] == null)
			{
				continue;
			}
			if (PlayerManager.Equipment[i].isNewHarvest && PlayerManager.Equipment[i].Quality >= (int)EPropQuality.Gold)
			{
				list.Add(PlayerManager.Equipment[i]);
			}
		}
		return list;
	}
	public static void BackToTown(bool save)
	{
		// When saving, golden pickups move into the owned list and the rest are dropped; both
		// lists are reset afterwards.
		if (save)
		{
			if (toAddProps.Count > 0)
			{
				for (int i = 0; i < toAddProps.Count; i++)
				{
					if (toAddProps[i].Quality >= (int)EPropQuality.Gold)
					{
						toAddProps[i].isNewHarvest = false;
						// Uncounting first keeps the total unchanged, since AddPropsWithoutCompute
						// adds the stack back.
						UncountProps(toAddProps[i]);
						AddPropsWithoutCompute(ref myProps, toAddProps[i]);
					}else
					{
						// Dropped pickups are taken off the count, and the key is removed once
						// nothing of that template remains.
						propsCount[toAddProps[i].iTempleteId] -= toAddProps[i].iCurrStack;
						if (propsCount[toAddProps[i].iTempleteId] <= 0)
						{
							propsCount.Remove(toAddProps[i].iTempleteId);
						}
					}
				}
			}
		}else
		{//试炼模式的未添加则清空
			// Without saving, the owned list and counts are rebuilt from the snapshot written by
			// SaveHadProp(true).
			myProps.Clear();
			propsCount.Clear();
			InitHadProps(ref myProps, PlayerPrefs.GetString(RecordId.TEMP_RECORD_PROPS));
		}
		// The picked-up list is emptied in both branches.
		toAddProps.Clear();
	}
	#endregion
}
