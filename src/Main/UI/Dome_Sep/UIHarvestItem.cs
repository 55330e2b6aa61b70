/*
 * Builds a harvest panel: it fills the static labels, shows the pending experience, level and gold
 * from TempRecord, and keeps those three numbers current through TempRecord.onTempValueChange.
 * Rune rows and prop cells are built on the first Active call only, guarded by hadInit; for props,
 * Active reserves one scroller slot per entry of harvestList, and the scroller calls back into
 * AddItem to build each cell from harvestList by index. When PropsManager raises onDSProps for a
 * listed prop, the entry is removed at the same index from harvestList, harvestPropList and the
 * scroller. Free unsubscribes both events and frees rune rows only if Active has run.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using ComponentEngine;

public class UIHarvestItem : UIBaseItem
{
    Text txt_exp;
    Text txt_level;
    Text txt_gold;
    private Button btn_harvest;
    private Button btn_handbook;
    private Button btn_backToTown;

    UILayoutGroup runeGroup;
    List<UIRuneItem> runeItems;

    List<Props> harvestList;
    List<UIHarvestPropItem> harvestPropList;
    UIMultiScroller uiMultiScroller;

    /// <summary>
    /// Set by the first Active call; stops later Active calls from rebuilding the lists and tells
    /// Free whether runeItems exists.
    /// </summary>
    bool hadInit = false;
    /// <summary>
    /// back_to_town decides whether the return-to-town button is visible; the harvest and handbook
    /// buttons are always hidden here.
    /// </summary>
    public UIHarvestItem(IGUI gui, Transform trans,bool back_to_town)
        : base(gui, trans)
    {
        GameTools.GetComponent<Text>(trans, "Txt_juese").text = S._("角色");
        GameTools.GetComponent<Text>(trans, "Txt_fuwen").text = S._("符印");
        GameTools.GetComponent<Text>(trans, "Txt_zhanlipin").text = S._("本次成果");
        GameTools.GetComponent<Text>(trans, "Txt_huichengmiaoshu").text = S._("使用回城灵符回到主城后可保留的物品");

        GameTools.GetComponent<Text>(trans, "Txt_jingyanzengjia").text = S._("经验增加");
        GameTools.GetComponent<Text>(trans, "Txt_dengjizengjia").text = S._("等级增加");
        GameTools.GetComponent<Text>(trans, "Txt_huangjinzengjia").text = S._("黄金增加");

        txt_exp = GameTools.GetComponent<Text>(trans, "Txt_jingyanshuzhi");
        txt_exp.text = TempRecord.ToAddExp.ToString();
        txt_level = GameTools.GetComponent<Text>(trans, "Txt_dengjishuzhi");
        txt_level.text = TempRecord.ToAddLevel.ToString();
        txt_gold = GameTools.GetComponent<Text>(trans, "Txt_huangjinshuzhi");
        txt_gold.text = TempRecord.ToAddGold.ToString();
        // The event is reached through the type name, so this handler stays registered across
        // panels until Free removes it.
        TempRecord.onTempValueChange += OnTempValueChange;

        btn_backToTown = GameTools.GetComponent<Button>(trans, "Btn_fanhui");
        btn_backToTown.GetComponentInChildren<Text>().text = S._("返回主城");
        // Clearing first ensures the click runs only this handler, even if the button already had
        // listeners attached.
        btn_backToTown.onClick.RemoveAllListeners();
        btn_backToTown.onClick.AddListener(delegate()
        {
            Control.audioManager.PlaySound("ui/yx_anniu", 0, 0);

            // Uses one prop of BackToTownQuestion.iTemplate before asking the scene manager to
            // return to town.
            PropsManager.HandleUsePropsByTemplateId(BackToTownQuestion.iTemplate, 1, string.Empty, true);
            Control.mySceneManager.BackToTown(true, false);
        });
        btn_backToTown.gameObject.SetActive(back_to_town);
        btn_harvest = GameTools.GetComponent<Button>(trans, "Btn_shouhuo");
        btn_harvest.gameObject.SetActive(false);
        btn_handbook = GameTools.GetComponent<Button>(trans, "Btn_tujian");
        btn_handbook.gameObject.SetActive(false);


        runeGroup = GameTools.GetComponent<UILayoutGroup>(trans, "Rune_List");
        uiMultiScroller = GameTools.GetComponent<UIMultiScroller>(trans, "Props_List");
        // Must be set before Active calls uiMultiScroller.AddItem, because the scroller builds
        // cells through this callback.
        uiMultiScroller.onAddItem = AddItem;

        PropsManager.onDSProps += OnDsProp;
    }

    public override void Active()
    {
        base.Active();
        if (!hadInit)
        {
            runeItems = new List<UIRuneItem>();
            // Each entry maps a rune id to the value passed to Modify; ids that
            // ChapterManager.GetRune cannot resolve are skipped and get no row.
            if (TempRecord.toAddRune.Count > 0)
            {
                int d_id = 0;
                UIRuneItem item = null;
                Rune rune = null;
                foreach (KeyValuePair<int, int> pair in TempRecord.toAddRune)
                {
                    d_id = pair.Key;
                    rune = ChapterManager.GetRune(d_id);
                    if (rune == null)
                    {
                        continue;
                    }
                    item = new UIRuneItem(runeGroup.AddItem().transform);
                    item.Modify(rune.strBgIcon, rune.strIcon, pair.Value);
                    runeItems.Add(item);
                }
            }
            harvestList = PropsManager.GetAllHarvest();
            harvestPropList = new List<UIHarvestPropItem>();
            // Only indexes are handed to the scroller; a null or empty harvest list leaves it
            // empty.
            if (harvestList != null && harvestList.Count > 0)
            {
                for (int i = 0; i < harvestList.Count; i++)
                {
                    uiMultiScroller.AddItem(i);
                }
            }
            hadInit = true;
        }
    }

    /// <summary>
    /// Builds the cell for one scroller slot, reading harvestList at item.Index; the icon is loaded
    /// at 60 by 60 once and cached on the Props object so later cells reuse it.
    /// </summary>
    void AddItem(UIMultiScrollItem item)
    {
        UIHarvestPropItem prop_item = new UIHarvestPropItem(uiLayout, item.trans);
        if (harvestList[item.Index].icon == null)
        {
            harvestList[item.Index].icon = Resource.GetIcon(harvestList[item.Index].strIcon, 60, 60);
        }
        prop_item.SetIcon(harvestList[item.Index].icon);
        // The prop's Quality enum value, cast to int, indexes CommonTexture.QualityIcon.
        prop_item.SetQualityIcon(CommonTexture.QualityIcon[(int)harvestList[item.Index].Quality]);
        prop_item.SetNumber(harvestList[item.Index].iCurrStack);
        harvestPropList.Add(prop_item);

    }

    /// <summary>
    /// Matches by reference and removes only the first match, at the same index in all three
    /// collections; before Active has run, harvestList is null and nothing happens.
    /// </summary>
    void OnDsProp(Props prop)
    {
        if (harvestList == null)
        {
            return;
        }
        for (int i = 0; i < harvestList.Count; i++)
        {
            if (harvestList[i] == prop)
            {
                harvestList.RemoveAt(i);
                harvestPropList.RemoveAt(i);
                uiMultiScroller.DelItem(i);
                break;
            }
        }
    }



    public override void Free()
    {
        // Unsubscribing comes before the hadInit check so both handlers are removed even if the
        // panel was never activated.
        TempRecord.onTempValueChange -= OnTempValueChange;
        PropsManager.onDSProps -= OnDsProp;
        if (!hadInit)
        {
            return;
        }
        if (runeItems.Count > 0)
        {
            for (int i = 0; i < runeItems.Count; i++)
                runeItems[i].Free();
            runeItems.Clear();
        }

    }

    /// <summary>
    /// Rereads all three pending values whenever TempRecord reports any change.
    /// </summary>
    void OnTempValueChange()
    {
        txt_exp.text = TempRecord.ToAddExp.ToString();
        txt_level.text = TempRecord.ToAddLevel.ToString();
        txt_gold.text = TempRecord.ToAddGold.ToString();

    }

}
