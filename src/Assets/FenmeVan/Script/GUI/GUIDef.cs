/*
 * Holds the numeric id of each screen and maps an id to its layout name. GuiLayoutName covers ids
 * 101 to 122 and returns an empty string for any other id, including ids 123 to 134 declared
 * below.
 */
using UnityEngine;

public class GUIDef
{
    /// <summary>
    /// Each case returns the constant's name without the "GUI_" prefix; GUI_MapGUI (113) gives
    /// "MapGUI".
    /// </summary>
    public static string GuiLayoutName(int gui_id)
    {
        switch (gui_id)
        {
            case GUI_MainGUI: return "MainGUI";
            case GUI_QuestionGUI: return "QuestionGUI";
            case GUI_PauseGUI: return "PauseGUI";
            case GUI_TipsInfoGUI: return "TipsInfoGUI";
            case GUI_GetPropsTipsGUI: return "GetPropsTipsGUI";
            case GUI_SettingGUI: return "SettingGUI";
            case GUI_ArchiveGUI: return "ArchiveGUI";
            case GUI_EnchantGUI: return "EnchantGUI";
            case GUI_GildGUI: return "GildGUI";
            case GUI_HandbookGUI: return "HandbookGUI";
            case GUI_HarvestGUI: return "HarvestGUI";
            case GUI_LoginGUI: return "LoginGUI";
            case GUI_MapGUI: return "MapGUI";
            case GUI_MonsterGUI: return "MonsterGUI";
            case GUI_MysteryStoreGUI: return "MysteryStoreGUI";
            case GUI_PackageGUI: return "PackageGUI";
            case GUI_ReformGUI: return "ReformGUI";
            case GUI_SkillGUI: return "SkillGUI";
            case GUI_StoreGUI: return "StoreGUI";
            case GUI_StrengthenGUI: return "StrengthenGUI";
            case GUI_ReliveGUI: return "ReliveGUI";
            case GUI_StoryGUI: return "StoryGUI";
        }
        return string.Empty;
    }

    /// <summary>
    /// Ids run consecutively from 101. A new id needs its own case in GuiLayoutName to get a
    /// non-empty name.
    /// </summary>
    public const int GUI_MainGUI = 101;
    public const int GUI_QuestionGUI = 102;
    public const int GUI_PauseGUI = 103;
    public const int GUI_TipsInfoGUI = 104;
    public const int GUI_GetPropsTipsGUI = 105;
    public const int GUI_SettingGUI = 106;
    public const int GUI_ArchiveGUI = 107;
    public const int GUI_EnchantGUI = 108;
    public const int GUI_GildGUI = 109;
    public const int GUI_HandbookGUI = 110;
    public const int GUI_HarvestGUI = 111;
    public const int GUI_LoginGUI = 112;
    public const int GUI_MapGUI = 113;
    public const int GUI_MonsterGUI = 114;
    public const int GUI_MysteryStoreGUI = 115; //商城界面
    public const int GUI_PackageGUI = 116;
    public const int GUI_ReformGUI = 117;
    public const int GUI_SkillGUI = 118;
    public const int GUI_StoreGUI = 119;
    public const int GUI_StrengthenGUI = 120;
    public const int GUI_ReliveGUI = 121;
    public const int GUI_StoryGUI = 122;
    public const int GUI_GuideGUI = 123;
    public const int GUI_TouchMoveGUI = 124;
    public const int GUI_AdGUI = 125;
    public const int GUI_FightInfoGUI = 126;
    public const int GUI_MonsterInfoGUI = 127;
    public const int GUI_GainPropsGUI = 128;
    public const int GUI_ExchangeGUI = 129; //兑换ＧＵＩ
    public const int GUI_InventoryGUI = 130; //材料库
    public const int GUI_PotionStoreGUI = 131; //药剂商店
    public const int GUI_EquipmentStoreGUI = 132; //装备商店
    public const int GUI_RewardGUI = 133; //除妖奖励
    public const int GUI_RateGUI = 134;//好评评价
}
