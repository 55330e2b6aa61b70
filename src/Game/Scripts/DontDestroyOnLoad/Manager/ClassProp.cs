/*
 * Defines the item data used by the player's bag. BaseProps holds one template and parses its
 * pipe-separated attribute id lists. The Props constructor copies a template into a live item with
 * its own sequential id. For enchant items it then reads level and rate entries from iSecParm; for
 * equipment it rolls main attributes through the props manager and assist attributes from the
 * chapter's AttrValueRange pool, without repeating a type. AttrValueRange makes the random rolls,
 * Attr formats names and values for display, and StrengthenSuccessRate computes strengthening
 * chances that drop once a threshold level is reached.
 */
using System;
using System.Collections.Generic;
using ComponentEngine;
using UnityEngine;

/// <summary>
/// Template values for one kind of item, copied field by field into each Props built from it;
/// mainAttr and necessaryAssistAttr are filled only through the two Init methods below.
/// </summary>
public class BaseProps
{
    public int iTempleteId;
    public string strName;
    public string strIcon;
    public string strModel;
    public short iQuality;
    public short iLevel;
    public string strEvent;
    public string strDes;
    public int iChapter;
    public int iMode;
    /// <summary>
    /// Kept as int here; the Props constructor casts it to EPropType.
    /// </summary>
    public int iBigType;

    public int iSmallType;
    public int iMaxStack;
    public EComsumeType sellType;
    public int iSellValue;

    /// <summary>
    /// 主属性个数列表
    /// </summary>
    public int[] mainAttr;

    /// <summary>
    /// 必随机属性列表
    /// </summary>
    public EnumAttrType[] necessaryAssistAttr;

    /// <summary>
    /// 辅助属性个数
    /// </summary>
    public int iRandomAssistAttrCount;

    public int iFirParm;

    /// <summary>
    /// For enchant templates the Props constructor reads this as pipe-separated entries, each
    /// holding a comma-separated level, show rate and optional real rate.
    /// </summary>
    public string iSecParm;

    /// <summary>
    /// Parses a pipe list such as "3|5|7" into mainAttr = {3,5,7}; null or "-1" leaves mainAttr as
    /// it was, an entry that fails int.Parse is dropped silently ("3|x|7" gives {3,7}), and an
    /// empty string gives an empty array.
    /// </summary>
    public void InitMainAttr(string str_attr)
    {
        if (str_attr == null || str_attr == "-1")
        {
            return;
        }

        string[] array_attr_type_list = str_attr.Split('|');
        if (array_attr_type_list == null || array_attr_type_list.Length < 1)
        {
            return;
        }

        List<int> list_attr_type_list = new List<int>();
        for (int i = 0; i < array_attr_type_list.Length; i++)
        {
            try
            {
                list_attr_type_list.Add(int.Parse(array_attr_type_list[i]));
            }
            catch (Exception)
            {
            }
        }

        mainAttr = list_attr_type_list.ToArray();
    }

    /// <summary>
    /// Same parsing as InitMainAttr, except that each parsed number is cast straight to
    /// EnumAttrType.
    /// </summary>
    public void InitNecessaryAssistAttr(string str_attr)
    {
        if (str_attr == null || str_attr == "-1")
        {
            return;
        }

        string[] array_attr_type_list = str_attr.Split('|');
        if (array_attr_type_list == null || array_attr_type_list.Length < 1)
        {
            return;
        }

        List<EnumAttrType> list_attr_type_list = new List<EnumAttrType>();
        for (int i = 0; i < array_attr_type_list.Length; i++)
        {
            try
            {
                list_attr_type_list.Add((EnumAttrType)int.Parse(array_attr_type_list[i]));
            }
            catch (Exception)
            {
            }
        }

        necessaryAssistAttr = list_attr_type_list.ToArray();
    }
}

/// <summary>
/// 附魔附加值
/// </summary>
public class EnchantAffect
{
    /// <summary>
    /// 被影响属性
    /// </summary>
    public EnumAttrType Type;

    /// <summary>
    /// 被影响属性附魔等级
    /// </summary>
    public int iLevel;

    /// <summary>
    /// 被影响属性概率显示
    /// </summary>
    public int iShowRate;

    /// <summary>
    /// 被影响属性概率
    /// </summary>
    public int iRealRate;

    /// <summary>
    /// 附魔范围
    /// </summary>
    public AttrValueRange ValueRange;

    /// <summary>
    /// Rolls again on every read, so two reads can differ; with no range set it is 0.
    /// </summary>
    public int RandomValue
    {
        get
        {
            if (ValueRange == null)
            {
                return 0;
            }

            return ValueRange.RandomValue;
        }
    }

    /// <summary>
    /// Shows the attribute name followed by the min-max range, or a fixed "0-1" when no range is
    /// set.
    /// </summary>
    public override string ToString()
    {
        if (ValueRange == null)
        {
            return string.Format("{0} 0-1", Attr.AttrName(Type));
        }

        return string.Format("{0} {1}-{2}", Attr.AttrName(Type), ValueRange.iMinValue, ValueRange.iMaxValue);
    }
}

/// <summary>
/// 道具类（主要用于玩家背包）
/// </summary>
public class Props : BaseItem, IComparable
{
    /// <summary>
    /// 道具序列号
    /// </summary>
    public int iId;

    /// <summary>
    /// 道具基础数据id
    /// </summary>
    public int iTempleteId;

    /// <summary>
    /// 当前可堆叠数量
    /// </summary>
    public int iCurrStack;

    /// <summary>
    /// 是否被锁定
    /// </summary>
    private bool isLock;

    public delegate void OnLockValueChange(bool ok);
    /// <summary>
    /// 锁定发生改变
    /// </summary>
    public OnLockValueChange onLockValueChange;

    /// <summary>
    /// 是否被锁定
    /// </summary>
    public bool Lock
    {
        get
        {
            return isLock;
        }

        set
        {
            // The callback runs on every assignment, even when the value has not changed.
            isLock = value;

            if (onLockValueChange != null)
            {
                onLockValueChange(isLock);
            }
        }
    }

	
    //基础数据
    /// <summary>
    /// 道具名称
    /// </summary>
    public string strName;

    /// <summary>
    /// 道具Icon名称
    /// </summary>
    public string strIcon;

    public string strModel;

    private short iQuality;

    /// <summary>
    /// 是否是新收获的
    /// </summary>
    public bool isNewHarvest;
    /// <summary>
    /// 穿戴过装备 ，取消新获得装备角标，需求不一样了
    /// 
    /// </summary>
    public bool hadEquipment;

    public bool isNew;
    
    /// <summary>
    /// Numeric order is white 0, blue 1, gold 2, pink 3.
    /// </summary>
    public const int QUALITY_GOLD = 2;
    public const int QUALITY_WHITE = 0;
    public const int QUALITY_BLUE = 1;
    public const int QUALITY_PINK = 3;
    
    /// <summary>
    /// 道具品质
    /// </summary>
    public short Quality
    {
        get
        {
            return iQuality;
        }

        set
        {
            // Clamps the value to a valid index of the QualityIcon array; with four icons, 7
            // becomes 3 and -1 becomes 0.
            iQuality = (short)Mathf.Clamp(value, 0, CommonTexture.QualityIcon.Length - 1);
        }
    }

    /// <summary>
    /// 道具等级
    /// </summary>
    public short iLevel;

    /// <summary>
    /// 使用道具触发效果
    /// </summary>
    public string strEvent;

    /// <summary>
    /// 道具说明
    /// </summary>
    public string strDes;

    /// <summary>
    /// 章
    /// </summary>
    public int iChapter;

    /// <summary>
    /// 章模式
    /// </summary>
    public int iMode;

    /// <summary>
    /// 章模式组合
    /// 高32位表示章
    /// 低32位表示模式
    /// </summary>
    public long iChapterRefid;

    /// <summary>
    /// 道具的大分类
    /// </summary>
    public EPropType iBigType;

    /// <summary>
    /// 道具的小分类
    /// </summary>
    public int iSmallType;

    /// <summary>
    /// 允许叠加的最大数量
    /// </summary>
    public int iMaxStack;

    /// <summary>
    /// 图标
    /// </summary>
    public Texture2D icon;

    /// <summary>
    /// 出售类型
    /// </summary>
    public EComsumeType sellType;

    /// <summary>
    /// Per-instance mask, set once in the constructor; iSellValue holds the price XORed with it.
    /// </summary>
    private int RandomValue;
    /// <summary>
    /// 出售价格
    /// </summary>
    private int iSellValue;
    public int SellValue
    {
        get
        {
            // XOR with the same mask undoes the stored form: a price of 50 with mask 6 is stored
            // as 52, and 52 ^ 6 reads back as 50.
            return iSellValue ^ RandomValue;
        }
        set
        {
            iSellValue = value ^ RandomValue;
        }
    }

    private int iStrengthenLevel;
    
    public int StrengthenLevel
    {
        get { return iStrengthenLevel; }
        set { iStrengthenLevel = value; }
    }


    /// <summary>
    /// 武器防具属性
    /// </summary>
    public Attr[] mainAttr;

    /// <summary>
    /// 武器防具属性
    /// </summary>
    public Attr[] assistAttr;

    /// <summary>
    /// 附魔属性和值
    /// </summary>
    public Attr enchantAttr;

    /// <summary>
    /// 附魔说明
    /// </summary>
    public string[] enchantDes;

    /// <summary>
    /// 附魔属性列表
    /// </summary>
    public EnumAttrType[] enchantList;

    /// <summary>
    /// 附魔概率显示列表
    /// </summary>
    public int[] enchantShowRate;

    /// <summary>
    /// 附魔真实概率列表
    /// </summary>
    public int[] enchantRealRate;

    /// <summary>
    /// 附魔强化等级列表
    /// </summary>
    public int[] enchantLevel;

    /// <summary>
    /// 是否能强化
    /// </summary>
    public bool canStrengthen;

    /// <summary>
    /// 消耗类型
    /// </summary>
    public EComsumeType strengthenComsumeType;

    /// <summary>
    /// 消耗数值
    /// </summary>
    public int iStrengthenComsumeValue;

    /// <summary>
    /// 改良次数
    /// </summary>
    public int iRemouldTime;

    /// <summary>
    /// 消耗类型
    /// </summary>
    public EComsumeType remouldComsumeType;

    /// <summary>
    /// 消耗数值
    /// </summary>
    public int iRemouldComsumeValue;

    /// <summary>
    /// 是否可以改良
    /// </summary>
    public bool canRemould;

    /// <summary>
    /// 改良使用的辅助属性下标
    /// </summary>
    public int iRemouldAssistAttrIndex = -1;

    public int iFirParm;

    public string iSecParm;

    /// <summary>
    /// Shared counter behind iId; it is incremented before use, so the first item gets 100002, and
    /// ids keep rising for the life of the process.
    /// </summary>
    private static int RealId = 100001;

    /// <summary>
    /// 道具的构造函数
    /// </summary>
    /// <param name="num">数量</param>
    /// <param name="record">写入存档？</param>
    public Props(BaseProps base_prop, int num = 1, bool record = false)
    {
        iId = ++RealId;

        // The mask has to be set before the first SellValue assignment. Random.Range with int
        // bounds excludes the upper bound, so the mask lies in 1..int.MaxValue-1 and is never
        // zero.
        RandomValue = UnityEngine.Random.Range(1, int.MaxValue);
        SellValue = 0;

		iTempleteId = base_prop.iTempleteId;
		strName = base_prop.strName;
		strIcon = base_prop.strIcon;
        strModel = base_prop.strModel;
        // Goes through the Quality setter, so the template's quality is clamped to the icon range.
        Quality = base_prop.iQuality;
		iLevel = base_prop.iLevel;
		strEvent = base_prop.strEvent;
        strDes = base_prop.strDes;
        iChapter = base_prop.iChapter;
        iMode = base_prop.iMode;
        iBigType = (EPropType)base_prop.iBigType;
        iSmallType = base_prop.iSmallType;
        iMaxStack = base_prop.iMaxStack;
        iCurrStack = num;
        sellType = base_prop.sellType;
        SellValue = base_prop.iSellValue;
        iFirParm = base_prop.iFirParm;
        iSecParm = base_prop.iSecParm;
        // Chapter goes into the high 32 bits and mode into the low 32: chapter 3 with mode 1 gives
        // 3<<32 + 1 = 12884901889. This key selects the chapter's assist attribute pool further
        // down.
        iChapterRefid = (((long)iChapter) << 32) + iMode;

        // 附魔
        if (iBigType == EPropType.EEnchant)
        {
            // Enchant items share the template's array (the reference, not a copy), and the four
            // arrays below are sized to its length.
            enchantList = base_prop.necessaryAssistAttr;
            enchantDes = new string[enchantList.Length];
            enchantShowRate = new int[enchantList.Length];
			enchantRealRate = new int[enchantList.Length];
			enchantLevel = new int[enchantList.Length];

            //extract show rate
            var parms = iSecParm.Split('|');
         
            string[] parm=null;
            // Entry i fills slot i. When there are fewer entries than attributes, the remaining
            // rates and levels stay 0 and their descriptions stay null; extra entries are ignored.
            for (int i = 0; i < enchantShowRate.Length; i++)
            {
                if(i >= parms.Length)
                {
                    break;
                }

                parm = parms[i].Split(',');
                if (parm == null)
                {
                    continue;
                }

                // Entry "5,300" gives level 5, show rate 300 and real rate 300; entry "5,300,150"
                // sets the real rate to 150 instead.
                enchantLevel[i] = int.Parse(parm[0]);
                enchantShowRate[i] = int.Parse(parm[1]);
                enchantRealRate[i] = enchantShowRate[i];

				if (parm.Length > 2)
				{
					enchantRealRate[i] = int.Parse(parm[2]);
				}

                // Rates are in tenths of a percent, so a show rate of 300 is displayed as 30%.
                enchantDes[i] = string.Format(S._("【附魔】{0} Lv{1} {2}%"), Attr.AttrName(enchantList[i]), enchantLevel[i], enchantShowRate[i] * 0.1f);
            }
        }
        // 装备
        else if (iBigType == EPropType.Equipment)
        {
            if (record)
            {

            }
            else
            {
                // The same list collects the main attributes, is cleared, and is then reused for
                // the assist attributes.
                List<Attr> list_tmp_attr = new List<Attr>();

                //主属性
                if (base_prop.mainAttr != null)
                {
                    AttrValueRange avr;
                    for (int i = 0; i < base_prop.mainAttr.Length; i++)
                    {
                        // Each template entry is an id handed to the props manager; the range it
                        // returns is rolled once, here.
                        avr = Control.propsManager.GetMainAttr(base_prop.mainAttr[i]);
                        list_tmp_attr.Add(new Attr(avr.Type, avr.RandomValue));
                    }

                    mainAttr = list_tmp_attr.ToArray();
                }

                list_tmp_attr.Clear();

                //辅助属性
                List<AttrValueRange> list_attr_ranges = PropsManager.GetChapterAssistAttr(iChapterRefid);

                //必随机
                if (base_prop.necessaryAssistAttr != null)
                {
                    // Each required type takes the first matching range from the chapter pool and
                    // removes it from that list, so the random draws below cannot pick it again; a
                    // type that is not in the pool adds nothing.
                    EnumAttrType attr_type;
                    for (int i = 0; i < base_prop.necessaryAssistAttr.Length; i++)
                    {
                        attr_type = base_prop.necessaryAssistAttr[i];
                        for (int j = 0; j < list_attr_ranges.Count; j++)
                        {
                            if (list_attr_ranges[j].Type == attr_type)
                            {
                                list_tmp_attr.Add(new Attr(
                                    attr_type,
                                    list_attr_ranges[j].RandomValue
                                    ));
                                list_attr_ranges.RemoveAt(j);
                                break;
                            }
                        }
                    }
                }

                int index;
                if (base_prop.iRandomAssistAttrCount > 0)
                {
                    for (int i = 0; i < base_prop.iRandomAssistAttrCount; i++)
                    {
                        // Picks uniformly among the ranges still left and removes the pick, so no
                        // type repeats: with 5 left and 2 to draw, the first pick is from 5 and
                        // the second from 4.
                        index = UnityEngine.Random.Range(0, list_attr_ranges.Count);
                        list_tmp_attr.Add(new Attr(
                            list_attr_ranges[index].Type,
                            list_attr_ranges[index].RandomValue
                            ));
                        list_attr_ranges.RemoveAt(index);
                    }
                }

                assistAttr = list_tmp_attr.ToArray();
                list_attr_ranges.Clear();
                list_attr_ranges = null;
            }
        }
    }

    /// <summary>
    /// 比较两个道具优先级（只比较不同大分类或小分类的道具）
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public int CompareTo(object obj)
    {
        // Sorts by big type first. Within equipment it sorts by small type and then by template
        // id; within any other big type, by template id alone. For example, two equipment items
        // with small types 2 and 1 put the small-type-1 item first.
        Props other = obj as Props;

        if (other.iBigType == iBigType)
        {
            if (other.iBigType == EPropType.Equipment)
            {
                if (other.iSmallType == iSmallType)
                {
                    return iTempleteId.CompareTo(other.iTempleteId);
                }

                return iSmallType.CompareTo(other.iSmallType);
            }

            return iTempleteId.CompareTo(other.iTempleteId);
        }

        // Enum CompareTo compares the underlying numeric values.
        return iBigType.CompareTo(other.iBigType);
    }
}

/// <summary>
/// One rolled attribute: its type and integer value, plus helpers for display text.
/// </summary>
public class Attr
{
    public EnumAttrType Type;
    public int iValue;
    public Attr(EnumAttrType type, int value)
    {
        Type = type;
        iValue = value;
    }

    /// <summary>
    /// For attack interval, iValue is used as an index into this array: 0 slow, 1 medium, 2 fast.
    /// </summary>
    public static string[] StringAttackInter = new string[] { S._("慢速"), S._("中速"), S._("快速") };
    /// <summary>
    /// Attack interval prints only its speed word. Crit and dodge are stored in tenths and
    /// truncated, so 155 prints as 15. Every other type prints name and raw value through the
    /// caller's format.
    /// </summary>
    public string ToString(string format = "{0}:{1}")
    {
        switch (Type)
        {
            case EnumAttrType.fAttackInterval:
                return string.Format("{0}", StringAttackInter[iValue]);
            case EnumAttrType.iCrit:
            case EnumAttrType.iDodge:
                return string.Format(format, AttrName(Type), (int)(iValue * 0.1f));
            default:
                return string.Format(format, AttrName(Type), iValue);
        }
    }

    /// <summary>
    /// 借助动态类型枚举获取字符串
    /// </summary>
    public static string AttrName(EnumAttrType type)
    {
        switch (type)
        {
            case EnumAttrType.iExtraExp:
                return S._("额外经验");
            case EnumAttrType.iExtraGold:
                return S._("额外黄金");
            case EnumAttrType.iLucky:
                return S._("幸运值");
            case EnumAttrType.iAttack:           
            case EnumAttrType.iAssistAttack:
                return S._("攻击力");
            case EnumAttrType.iMaxHp:
                return S._("最大生命");
            case EnumAttrType.iMaxEnergy:
                return S._("最大魔法");
            case EnumAttrType.iMaxAttack:
            case EnumAttrType.iAssistMinAttack:
                return S._("最大攻击");
            case EnumAttrType.iMinAttack:
            case EnumAttrType.iAssistMaxAttack:
                return S._("最小攻击");
            case EnumAttrType.iDefense:
            case EnumAttrType.iAssistDefense:
                return S._("防御");
            case EnumAttrType.iPenetrate:
                return S._("穿透");
            case EnumAttrType.iCrit:
                return S._("暴击");
            case EnumAttrType.iMagic:
                return S._("魔力");
            case EnumAttrType.iDodge:
                return S._("闪避");
            case EnumAttrType.fRecoveryHp:
                return S._("生命恢复");
            case EnumAttrType.fRecEnergy:
                return S._("魔法恢复");
            case EnumAttrType.fMoveSpeed:
                return S._("速度");
            case EnumAttrType.fAttackInterval:
                return S._("攻速");
            case EnumAttrType.fCritHurtRate:
                return S._("暴击伤害");
            case EnumAttrType.iMitigationRating:
                return S._("减免系数");
             
            case EnumAttrType.iMetallicityAttack:
                return S._("金系攻击");
            case EnumAttrType.iFireAttack:
                return S._("火系攻击");
            case EnumAttrType.iAirresAttack:
                return S._("水系攻击");
            case EnumAttrType.iWoodAttack:
                return S._("木系攻击");
            case EnumAttrType.iSoilAttack:
                return S._("土系攻击");
                 
            case EnumAttrType.iMetallicityDefense:
                return S._("金系防御");
            case EnumAttrType.iFireDefense:
                return S._("火系防御");
            case EnumAttrType.iAirresDefense:
                return S._("水系防御");
            case EnumAttrType.iWoodDefense:
                return S._("木系防御");
            case EnumAttrType.iSoilDefense:
                return S._("土系防御");
        }

        // Any type without a case above gets an empty name.
        return string.Empty;
    }
}

/// <summary>
/// Inclusive min-max range for one attribute type, rolled each time RandomValue is read.
/// </summary>
public class AttrValueRange
{
    public EnumAttrType Type;
    public int iMinValue;
    public int iMaxValue;

    public int RandomValue
    {
        get
        {
            switch (Type)
            {
                case EnumAttrType.iCrit:
                case EnumAttrType.iDodge:
                case EnumAttrType.fMoveSpeed:
                case EnumAttrType.fCritHurtRate:
                    // These four types roll in steps of 10: a range of 125..180 calls
                    // Random.Range(12, 19), which yields 12..18 and therefore 120..180 in tens.
                    return UnityEngine.Random.Range(iMinValue / 10, iMaxValue / 10 + 1) * 10;
                default:
                    // The int overload of Random.Range excludes its upper bound, so the +1 makes
                    // iMaxValue reachable.
                    return UnityEngine.Random.Range(iMinValue, iMaxValue + 1);
            }
        }
    }

    /// <summary>
    /// Returns a new instance, so the copy can be changed without affecting the source.
    /// </summary>
    public static AttrValueRange Clone(AttrValueRange target)
    {
        return new AttrValueRange()
        {
            Type = target.Type,
            iMinValue = target.iMinValue,
            iMaxValue = target.iMaxValue,
        };
    }
}

public class StrengthenSuccessRate
{
    public int iMainChapter;
    public int iAdditionChapter;
    public int iInitRealRate;
    public int iInitShowRate;
    public int iBeginRedLevel;
    public int iRedRealRate;
    public int iRedShowRate;

    /// <summary>
    /// Stays flat until level+1 reaches iBeginRedLevel, then drops by iRedRealRate per level and
    /// never goes below 0. With begin 5, initial 800 and step 100: level 3 returns 800 unchanged,
    /// level 4 gives 800-(4+2-5)*100 = 700, and level 11 hits the floor of 0.
    /// </summary>
    public int RealRate(int level)
    {
        if (level + 1 >= iBeginRedLevel)
        {
            return Mathf.Max(0, iInitRealRate - (level + 2 - iBeginRedLevel) * iRedRealRate);
        }

        return iInitRealRate;
    }

    /// <summary>
    /// Same curve as RealRate, using the displayed-rate fields.
    /// </summary>
    public int ShowRate(int level)
    {
        if (level + 1 >= iBeginRedLevel)
        {
            return Mathf.Max(0, iInitShowRate - (level + 2 - iBeginRedLevel) * iRedShowRate);
        }

        return iInitShowRate;
    }
}
