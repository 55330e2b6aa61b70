/*
 * Wraps prefab hierarchies in UI item classes. Each class finds child components by name through
 * GameTools.GetComponent, hides or resets them in its constructor, and fills them later from game
 * data. UIPropsInfoItem shows an item's name, price, lock state and attribute rows in two layout
 * groups, and its static GeneralMainAttr builds main attribute rows. UIReformAttrItem and
 * UIRuneItem are small row widgets. UISceneInfoItem drives the main scene HUD: its buttons pass
 * numeric ids to uiLayout.GUIEvent, SceneBuildTrigger reveals building entries, and static fields
 * hold a swipe-to-rotate camera state machine that Action advances each frame. UISettingItem
 * toggles Config flags and mirrors them in check images.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows one Props record. The constructor leaves every visual hidden or blank, so nothing appears
/// until ModifyProps is called.
/// </summary>
public class UIPropsInfoItem : UIBaseItem
{
    private Text txt_name;
    private Text txt_sell_gold;

    private Button btn_lock;
    private Button btn_unlock;

    private UILayoutGroup mainAttrLayout;
    private UILayoutGroup assistAttrLayout;
    private RawImage icon;
    private Image quality_icon;
    private Image sell_icon;
    private Props props;
    private Text txt_des;
    private Image bg;
    private Image fenge_you;
    private Image fenge_zuo;

    /// <summary>
    /// Set once in the constructor from the owning GUI's id. ModifyProps uses it to show or hide
    /// the price text and the price icon.
    /// </summary>
    private bool showSellValue;

    public UIPropsInfoItem(IGUI gui, Transform trans)
        : base(gui, trans)
    {
        showSellValue = gui.iUiId == GUIDef.GUI_MysteryStoreGUI;

        fenge_you = GameTools.GetComponent<Image>(trans, "fengefuyou");
        fenge_zuo = GameTools.GetComponent<Image>(trans, "fengefuzuo");
        bg = GameTools.GetComponent<Image>(trans, "tubiaodikuang");

        fenge_you.enabled = false;
        fenge_zuo.enabled = false;
        bg.enabled = false;

        sell_icon = GameTools.GetComponent<Image>(trans, "Img_maichujiage");

        icon = GameTools.GetComponent<RawImage>(trans, "RImg_zhuangbeikuang");
        quality_icon = GameTools.GetComponent<Image>(trans, "Img_quality_icon");
        txt_name = GameTools.GetComponent<Text>(trans, "Txt_zhaungbeimingcheng");
        txt_sell_gold = GameTools.GetComponent<Text>(trans, "Txt_maichujiage");
        btn_unlock = GameTools.GetComponent<Button>(trans, "Btn_weishangsuo");
        btn_lock = GameTools.GetComponent<Button>(trans, "Btn_shangsuo");
        mainAttrLayout = GameTools.GetComponent<UILayoutGroup>(trans, "Txt_main_attr");
        assistAttrLayout = GameTools.GetComponent<UILayoutGroup>(trans, "Txt_assist_attr");

        // The description Text is added at runtime to the same GameObject as the assist attribute
        // layout. It copies the name label's font, size, style, alignment and colour so the two
        // read alike.
        txt_des = assistAttrLayout.gameObject.AddComponent<Text>();
        txt_des.font = txt_name.font;
        txt_des.fontSize = txt_name.fontSize;
        txt_des.fontStyle = txt_name.fontStyle;
        txt_des.alignment = txt_name.alignment;
        txt_des.color = txt_name.color;

        txt_name.text = string.Empty;
        txt_sell_gold.text = string.Empty;

        quality_icon.enabled = false;
        icon.enabled = false;

        txt_sell_gold.enabled = false;
        sell_icon.enabled = false;

        // The lock button is visible while the item is locked, so clicking it clears Lock and
        // swaps in the unlock button. The null check lets a click before ModifyProps still swap
        // the buttons without touching any data.
        btn_lock.onClick.AddListener(() =>
        {
            if (props != null)
            {
                props.Lock = false;
            }
            btn_unlock.gameObject.SetActive(true);
            btn_lock.gameObject.SetActive(false);
        });
        // Mirror of the lock handler: it sets Lock and shows the lock button instead.
        btn_unlock.onClick.AddListener(() =>
        {
            if (props != null)
            {
                props.Lock = true;
            }
            btn_unlock.gameObject.SetActive(false);
            btn_lock.gameObject.SetActive(true);
        });

        // Both lock buttons stay hidden until ModifyProps picks one from prop.Lock.
        btn_unlock.gameObject.SetActive(false);
        btn_lock.gameObject.SetActive(false);
    }

    /// <summary>
    /// prop must be non-null, since prop.Lock is read directly. Sell_icon and Sell_value override
    /// the shown price: when a sprite is given, the text shows Sell_value. Without one, the text
    /// shows props.SellValue and the icon keeps whatever sprite it already had.
    /// </summary>
    public void ModifyProps(Props prop, Sprite Sell_icon = null, int Sell_value = 0)
    {
        props = prop;

        txt_sell_gold.enabled = showSellValue;
        sell_icon.enabled = showSellValue;

        fenge_you.enabled = true;
        fenge_zuo.enabled = true;

        // Afterwards exactly one of the two lock buttons is active, which matches the state the
        // constructor's click handlers expect.
        if (prop.Lock)
        {
            btn_unlock.gameObject.SetActive(false);
            btn_lock.gameObject.SetActive(true);
        }
        else
        {
            btn_unlock.gameObject.SetActive(true);
            btn_lock.gameObject.SetActive(false);
        }

        quality_icon.enabled = true;
        icon.enabled = true;
        bg.enabled = true;

        txt_name.text = props.strName;
        if (Sell_icon != null)
        {
            sell_icon.sprite = Sell_icon;
            txt_sell_gold.text = Sell_value.ToString();
        }
        else
        {
            txt_sell_gold.text = props.SellValue.ToString();
        }

        icon.texture = props.icon;
        // The Quality enum value is used as an index into CommonTexture.QualityIcon, so every
        // Quality value in use needs an entry there.
        quality_icon.sprite = CommonTexture.QualityIcon[(int)props.Quality];

        // Both layouts are cleared first, so a repeated call replaces the rows instead of
        // appending to those of the previous item.
        mainAttrLayout.ClearAllItem();
        assistAttrLayout.ClearAllItem();

        UIAttrItem item = null;
        switch (props.iBigType)
        {
            case EPropType.Equipment:
                txt_des.enabled = true;
                txt_des.text = props.strDes;
                if (props.mainAttr != null)
                {
                    GeneralMainAttr(mainAttrLayout, prop.mainAttr, TextAnchor.MiddleLeft);
                }

                if (props.assistAttr != null)
                {
                    // Each assist attribute becomes one ◆-prefixed row. The row whose index equals
                    // iRemouldAssistAttrIndex gets true as the second InitAttr argument, and every
                    // other row gets false.
                    for (int i = 0; i < props.assistAttr.Length; i++)
                    {
                        item = new UIAttrItem(assistAttrLayout.AddItem().transform, TextAnchor.MiddleLeft, 18);
                        item.InitAttr(string.Format("◆{0}", props.assistAttr[i].ToString("{0}:{1}")), props.iRemouldAssistAttrIndex == i);
                    }
                }

                // The enchant attribute, when present, is appended after the assist rows and
                // coloured blue.
                if (props.enchantAttr != null)
                {
                    item = new UIAttrItem(assistAttrLayout.AddItem().transform, TextAnchor.MiddleLeft, 18);
                    item.InitAttr(string.Format("◆{0}", props.enchantAttr.ToString("{0}:{1}")), false);
                    item.SetTextColor(Color.blue);
                }
                break;
            // Enchant items list their enchantDes strings as rows, and no main attributes are
            // drawn for them.
            case EPropType.EEnchant:
                txt_des.enabled = true;
                txt_des.text = props.strDes;
                if (prop.enchantDes != null)
                {
                    for (int i = 0; i < prop.enchantDes.Length; i++)
                    {
                        item = new UIAttrItem(assistAttrLayout.AddItem().transform, TextAnchor.MiddleLeft, 18);
                        item.InitAttr(string.Format("◆{0}", prop.enchantDes[i]), false);
                    }
                }
                break;
            case EPropType.ESundries:
                txt_des.enabled = true;
                txt_des.text = props.strDes;
                break;
            // Any other type shows no description, and both layouts stay empty because they were
            // cleared above.
            default:
                txt_des.enabled = false;
                break;
        }
    }

    public override void Free()
    {
    }

    /// <summary>
    /// Static, so callers can pass in their own layout. Min and max attack merge into one row,
    /// placed where the first of them appears, and every other attribute gets its own row. Example:
    /// [MinAttack 10, HP 50, MaxAttack 20] yields the attack row formatted with 10 and 20, then the
    /// HP row. A missing half stays 0. outline applies only to non-attack rows.
    /// </summary>
    public static void GeneralMainAttr(UILayoutGroup mainAttrLayout, Attr[] mainAttr, TextAnchor alignmet=TextAnchor.MiddleLeft, int size = 16, float height = 30, bool outline = false)
    {
        UIAttrItem item = null;
        UIAttrItem item2 = null;

        int min = 0;
        int max = 0;

        for (int i = 0; i < mainAttr.Length; i++)
        {
            if (mainAttr[i].Type == ComponentEngine.EnumAttrType.iMinAttack || mainAttr[i].Type == ComponentEngine.EnumAttrType.iMaxAttack)
            {
                // Only the first min or max attack entry creates the merged row. Later entries
                // just update min or max.
                if (item == null)
                {
                    item = new UIAttrItem(mainAttrLayout.AddItem().transform, alignmet, size, height);
                }
                if (mainAttr[i].Type == ComponentEngine.EnumAttrType.iMinAttack)
                {
                    min = mainAttr[i].iValue;
                }
                else
                {
                    max = mainAttr[i].iValue;
                }
            }
            else
            {
                item2 = new UIAttrItem(mainAttrLayout.AddItem().transform, alignmet, size, height);
                item2.InitAttr(mainAttr[i].ToString("{0}:{1}"), false);
                if (outline)
                {
                    item2.AddOutLine();
                }
            }
        }

        // The merged row is filled after the loop, because both values are known only once every
        // entry has been seen.
        if (item != null)
        {
            item.InitAttr(string.Format(S._("攻击力:{0}-{1}"), min, max), false);
        }
    }
}

/// <summary>
/// One selectable row in an attribute list. The owner supplies the click action and toggles the
/// selection.
/// </summary>
public class UIReformAttrItem : UIBaseItem
{
    private Text txt_attr;
    private Image imag_selected;
    private Button btn_click;

    public UIReformAttrItem(Transform trans) : base(null, trans)
    {
        txt_attr = GameTools.GetComponent<Text>(trans, "Txt_shuxingmiaoshu");
        imag_selected = GameTools.GetComponent<Image>(trans, "Img_shuxingxuanzhong");
        btn_click = GameTools.GetComponent<Button>(trans, "Btn_click");
    }

    /// <summary>
    /// Clears the highlight but leaves the button's enabled state as SetSelected last left it.
    /// </summary>
    public void InitAttr(string attr)
    {
        txt_attr.text = attr;
        imag_selected.enabled = false;
    }

    /// <summary>
    /// Adds to the existing listeners rather than replacing them, so calling it twice runs both
    /// actions on each click.
    /// </summary>
    public void AddOnClickListener(UnityEngine.Events.UnityAction action)
    {
        btn_click.onClick.AddListener(action);
    }

    /// <summary>
    /// Disabling the button while the row is selected keeps it from being clicked again until it is
    /// deselected.
    /// </summary>
    public void SetSelected(bool ok)
    {
        imag_selected.enabled = ok;
        btn_click.enabled = !ok;
    }


}

/// <summary>
/// Shows a rune background, an active overlay and a count. It stores the icon names so that Free
/// can release them.
/// </summary>
public class UIRuneItem : UIBaseItem
{
    private RawImage rimg_bg;
    private RawImage rimg_icon;
    private Text number;

    private string strBg;
    private string strIcon;

    public UIRuneItem(Transform trans)
        : base(null, trans)
    {
        rimg_bg = GameTools.GetComponent<RawImage>(trans, "RImg_bg");
        rimg_icon = GameTools.GetComponent<RawImage>(trans, "RImg_active_bg");
        number = GameTools.GetComponent<Text>(trans, "Txt_number");
    }

    /// <summary>
    /// Both icons are requested at 60 by 60. The overlay is hidden when value is zero or negative,
    /// while the background and the "X value" text always show.
    /// </summary>
    public void Modify(string bg, string icon, int value)
    {
        strBg = bg;
        strIcon = icon;
        rimg_bg.texture = Resource.GetIcon(strBg, 60, 60);
        rimg_icon.texture = Resource.GetIcon(strIcon, 60, 60);
        number.text = string.Format("X {0}", value);
        rimg_icon.enabled = value > 0;
    }

    /// <summary>
    /// Releases the two icons named by the last Modify call before the base cleanup runs.
    /// </summary>
    public override void Free()
    {
        Resource.FreeIcon(strBg);
        Resource.FreeIcon(strIcon);
        base.Free();
    }
}

/// <summary>
/// Main scene HUD: money display, building shortcuts, collapsible strengthen and store menus,
/// potion element slots, and horizontal swipes that turn the camera in 90-degree steps.
/// </summary>
public class UISceneInfoItem : UIBaseItem
{
    private Button btnAddDiamond;
    private Button btnChooseChapter;
    private Button btn_inventory;
    private Button btn_store;
    private Button btn_strengthen;
    private Button btnFreeDiamond;
    private Button btnMoreGame;

    private Text txtGoldNumber;
    private Text txtDiamondNumber;

    private Image img_digong;
    private Image img_strengthen;
    private Image img_store_award;
    private Image img_cangku;
    private Image img_shangpu;

    //ui打开、关闭动画
    private string open_clip_name;
    private string close_clip_name;

    //ui动画
    private Animation strengthenAnimaion;
    private Animation storeAnimaion;

    //ui打开状态
    private Button btn_strengthenGUI;
    private Button btn_reformGUI;
    private Button btn_potionStoreGUI;
    private Button btn_equipStoreGUI;

    //奖励按钮
    private Button btn_rewardGUI;

    //奖励提示图标
    private Image imag_reward;

    /// <summary>
    /// Receives one UISkillElemItem per potion template reported through onSpecialMedicine.
    /// skillElemList tracks these items for deduplication and for Free.
    /// </summary>
    private UILayoutGroup skillElemLayout;

    private List<UISkillElemItem> skillElemList;

    public UISceneInfoItem(IGUI gui, Transform trans)
        : base(gui, trans)
    {
        skillElemLayout = GameTools.GetComponent<UILayoutGroup>(trans, "Elem_List");
        skillElemList = new List<UISkillElemItem>();

        // Plain assignment replaces any handler already stored in onSpecialMedicine.
        Control.playerManager.onSpecialMedicine = OnPotionModify;

        strengthenAnimaion = GameTools.GetComponent<Animation>(trans, "img_qianghua");
        storeAnimaion = GameTools.GetComponent<Animation>(trans, "img_shangpu");

        open_clip_name = "MainGUI_Strengthen_Open";
        close_clip_name = "MainGUI_Strengthen_Close";

        #region new
        // The strengthen and store buttons are looked up under their own panels, because both
        // panels contain children named Btn_qianghua and Btn_xiulian.
        Transform strengthen_trans = trans.FindChild("img_qianghua");

        txtGoldNumber = GameTools.GetComponent<Text>(trans, "Txt_jinbishuliang");
        txtDiamondNumber = GameTools.GetComponent<Text>(trans, "Txt_zuanshishuliang");
        btnAddDiamond = GameTools.GetComponent<Button>(trans, "Btn_zuanshijiahao");
        btnChooseChapter = GameTools.GetComponent<Button>(trans, "Btn_digongdown");
        btn_inventory = GameTools.GetComponent<Button>(trans, "Btn_cangkudown");
        btnFreeDiamond = GameTools.GetComponent<Button>(trans, "Btn_mianfei_zhuanshi");
        btnMoreGame = GameTools.GetComponent<Button>(trans, "Btn_gengduo_youxi");
        btn_rewardGUI = GameTools.GetComponent<Button>(trans, "Btn_jiangli");
        imag_reward = GameTools.GetComponent<Image>(btn_rewardGUI.transform, "Img_gantanhao");

        img_digong = GameTools.GetComponent<Image>(trans, "img_digong");
        img_strengthen = GameTools.GetComponent<Image>(trans, "img_qianghua");
        img_cangku = GameTools.GetComponent<Image>(trans, "img_cangku");

        img_shangpu = GameTools.GetComponent<Image>(trans, "img_shangpu");
        img_store_award = GameTools.GetComponent<Image>(trans, "Img_shangchengjiangli");
        img_store_award.enabled = false;

        btn_strengthen = GameTools.GetComponent<Button>(strengthen_trans, "Btn_qianghuadown");
        btn_strengthenGUI = GameTools.GetComponent<Button>(strengthen_trans, "Btn_qianghua");
        btn_reformGUI = GameTools.GetComponent<Button>(strengthen_trans, "Btn_xiulian");

        Transform store_trans = trans.FindChild("img_shangpu");
        btn_store = GameTools.GetComponent<Button>(store_trans, "Btn_shangpudown");
        btn_potionStoreGUI = GameTools.GetComponent<Button>(store_trans, "Btn_qianghua");
        btn_equipStoreGUI = GameTools.GetComponent<Button>(store_trans, "Btn_xiulian");

        // RemoveAllListeners before each AddListener drops any listeners already attached, so each
        // button sends exactly one id.
        btnAddDiamond.onClick.RemoveAllListeners();
        btnAddDiamond.onClick.AddListener(delegate()
        {
             uiLayout.GUIEvent(103);
        });

        btnChooseChapter.onClick.RemoveAllListeners();
        btnChooseChapter.onClick.AddListener(delegate()
        {
            uiLayout.GUIEvent(104);
        });

        btn_inventory.onClick.RemoveAllListeners();
        btn_inventory.onClick.AddListener(delegate()
        {
            uiLayout.GUIEvent(110);
        });

        btn_strengthenGUI.onClick.RemoveAllListeners();
        btn_strengthenGUI.onClick.AddListener(delegate()
        {
            uiLayout.GUIEvent(105);
        });

        btn_reformGUI.onClick.RemoveAllListeners();
        btn_reformGUI.onClick.AddListener(delegate()
        {
            uiLayout.GUIEvent(106);
        });

        btn_strengthen.onClick.RemoveAllListeners();
        // The toggle uses whether btn_strengthenGUI is active to choose between the close clip and
        // the open clip. The next click picks the other clip only if the played clip changes that
        // button's active state.
        btn_strengthen.onClick.AddListener(delegate()
        {
            if (btn_strengthenGUI.gameObject.activeSelf)
            {
                strengthenAnimaion.Play(close_clip_name);
            }
            else
            {
                strengthenAnimaion.Play(open_clip_name);
            }
        });

        btn_store.onClick.RemoveAllListeners();
        // The same toggle for the store, using btn_equipStoreGUI as the open flag and the same
        // clip names on the store's Animation.
        btn_store.onClick.AddListener(delegate()
        {
            if (btn_equipStoreGUI.gameObject.activeSelf)
            {
                storeAnimaion.Play(close_clip_name);
            }
            else
            {
                storeAnimaion.Play(open_clip_name);
            }
        });

        btn_equipStoreGUI.onClick.RemoveAllListeners();
        btn_equipStoreGUI.onClick.AddListener(delegate()
        {
            uiLayout.GUIEvent(112);
        });

        btn_potionStoreGUI.onClick.RemoveAllListeners();
        btn_potionStoreGUI.onClick.AddListener(delegate()
        {
            uiLayout.GUIEvent(111);
        });

        // Building entries start hidden. SceneBuildTrigger shows them, keyed by the same ids the
        // buttons send.
        img_digong.gameObject.SetActive(false);
        btnChooseChapter.gameObject.SetActive(false);
        img_strengthen.gameObject.SetActive(false);
        btn_strengthen.gameObject.SetActive(false);
        btn_store.gameObject.SetActive(false);
        img_shangpu.gameObject.SetActive(false);
        img_cangku.gameObject.SetActive(false);
        btn_inventory.gameObject.SetActive(false);
        #endregion

        // Shows the current money once, then follows Record.onMoneyChanged. Free removes this
        // subscription.
        SetMoney(PlayerManager.currRecord.Gold, PlayerManager.currRecord.Diamond);
        Record.onMoneyChanged += SetMoney;

        // Seeds the swipe's working angle from the camera, so the first drag starts from the
        // camera's real angle.
        fCameraAngleY = Control.mySceneManager.mainCameraScript.AngleY;

        ModifyStoreAwardState();

        btnFreeDiamond.onClick.RemoveAllListeners();
        btnFreeDiamond.onClick.AddListener(delegate()
        {
            uiLayout.GUIEvent(107);
        });

        btnMoreGame.onClick.RemoveAllListeners();
        btnMoreGame.onClick.AddListener(delegate()
        {
            uiLayout.GUIEvent(108);
        });

        GpDeviceInterface.GetVideoAdStatus();
        GpDeviceInterface.GoogleHasMoreGame();
        btnFreeDiamond.gameObject.SetActive(GpDeviceInterface.existVideoAd);
        btnFreeDiamond.gameObject.SetActive(false);
        btnMoreGame.gameObject.SetActive(GpDeviceInterface.existMoreGame);

        btn_rewardGUI.onClick.RemoveAllListeners();
        btn_rewardGUI.onClick.AddListener(delegate()
        {
            uiLayout.GUIEvent(113);
        });
    }

    /// <summary>
    /// Length in seconds of the snap tween in SpecialMoveCamera. The elapsed time in per is
    /// compared against it.
    /// </summary>
    static float duration = 1;

    /// <summary>
    /// Adds one element slot per potion template id and ignores ids already shown. On removal it
    /// frees and drops the first slot with that id.
    /// </summary>
    private void OnPotionModify(bool add, Props prop)
    {
        if (add)
        {
            if (skillElemList.Count > 0)
            {
                for (int i = 0; i < skillElemList.Count; i++)
                {
                    if (skillElemList[i].iElemId == prop.iTempleteId)
                    {
                        return;
                    }
                }
            }
            // New slots are keyed by template id, the value that both the duplicate check and
            // removal compare.
            UISkillElemItem item = new UISkillElemItem(skillElemLayout.AddItem().transform);
            item.isPotionElem = true;
            item.InitAttr(prop.iTempleteId, prop.strIcon);
            skillElemList.Add(item);
        }
        else
        {
            if (skillElemList.Count > 0)
            {
                for (int i = 0; i < skillElemList.Count; i++)
                {
                    if (skillElemList[i].iElemId == prop.iTempleteId)
                    {
                        skillElemList[i].Free();
                        skillElemList.RemoveAt(i);
                        break;
                    }
                }
            }
        }
    }

    public void ModifyStoreAwardState()
    {
        img_store_award.enabled = false;

        // The marker shows when either the first-charge award or the daily first-charge award has
        // been gained but not yet collected.
        if ((PlayerManager.currRecord.hadGainFirChargeAward && !PlayerManager.currRecord.hadGetFirChargeAward)
            || (PlayerManager.currRecord.hadGainDailyFirChargeAward && !PlayerManager.currRecord.hadGetDailyFirChargeAward))
        {
            img_store_award.enabled = true;
        }
    }

    /// <summary>
    /// Also resets iOrigionAngleY and the drag state, so the next swipe snaps relative to this
    /// angle rather than an older one.
    /// </summary>
    public void SetCameraAngleY(int angle)
    {
        Control.mySceneManager.mainCameraScript.SetAngleY(angle);
        fCameraAngleY = angle;
        iOrigionAngleY = angle;
        ResetSpecialMove();
    }

    /// <summary>
    /// Refreshes the reward marker each time the item becomes active.
    /// </summary>
    public override void Active()
    {
        CheckMissionState();
    }

    public void CheckMissionState()
    {
        imag_reward.enabled = RewardManager.CheckAllAwardState();
    }

    private void SetMoney(int gold, int diamond)
    {
        txtGoldNumber.text = gold.ToString();
        txtDiamondNumber.text = diamond.ToString();
    }

    /// <summary>
    /// ui takes the ids the buttons send: 104 chapter, 105 strengthen, 110 inventory, 111 store. ok
    /// shows or hides both the image and its button. For 105 and 111, the close clip plays on that
    /// menu's Animation before the entry is toggled. Other ids are ignored.
    /// </summary>
    public void SceneBuildTrigger(int ui, bool ok)
    {
        switch (ui)
        { 
            case 104:
                img_digong.gameObject.SetActive(ok);
                btnChooseChapter.gameObject.SetActive(ok);
                break;
            case 105:
                strengthenAnimaion.Play(close_clip_name);
                img_strengthen.gameObject.SetActive(ok);
                btn_strengthen.gameObject.SetActive(ok);
                break;
            case 110:
                img_cangku.gameObject.SetActive(ok);
                btn_inventory.gameObject.SetActive(ok);
                break;
            case 111:
                storeAnimaion.Play(close_clip_name);
                img_shangpu.gameObject.SetActive(ok);
                btn_store.gameObject.SetActive(ok);
                break;
        }
    }

    /// <summary>
    /// Camera swiping pauses while a guide is running.
    /// </summary>
    public override void Action()
    {
        if (Control.myGuideManager.IsGuiding)   return;
        SpecialMoveCamera();
    }

    /// <summary>
    /// Stops any snap tween and forgets the current touch. iOrigionAngleY and fCameraAngleY keep
    /// their values.
    /// </summary>
    public void ResetSpecialMove()
    {
        autoMove = false;
        per = 0;
        startPos = Vector2.zero;
        isTouch = false;
    }

    /// <summary>
    /// Unsubscribes from money updates, then frees every potion slot and empties the list.
    /// </summary>
    public override void Free()
    {
        Record.onMoneyChanged -= SetMoney;
        if (skillElemList.Count > 0)
        {
            for (int i = 0; i < skillElemList.Count; i++)
            {
                skillElemList[i].Free();
            }

            skillElemList.Clear();
        }
    }

    /// <summary>
    /// The swipe state is static, so every UISceneInfoItem and every direct call to
    /// SpecialMoveCamera share it.
    /// </summary>
    private static bool isTouch;
    private static Vector2 startPos;
    private static Vector2 currPos;
    private static float fDelta;
    private static float fSumDelta;

    //最开始相机角度
    private static int iOrigionAngleY;
    //应该要转到的赋值
    private static int iTargetAngleY;
    /// <summary>
    /// True while the release tween runs. Input is ignored until the tween ends.
    /// </summary>
    private static bool autoMove;

    private static float fCameraAngleY;
    private static float per;
    private static float begin;
    private static float change;
    private static float fStartTime;

    /// <summary>
    /// Per-frame state machine that returns true only on the frame a snap tween finishes. While
    /// autoMove is set, it only advances the tween. Otherwise it handles press, drag and release,
    /// using only horizontal movement.
    /// </summary>
    public static bool SpecialMoveCamera()
    {
        if (autoMove)
        {
            per = Time.time - fStartTime;

            // Eases from begin by change over duration, using the seconds since release, and the
            // camera follows each frame's value.
            fCameraAngleY = Tween.Back.EaseInOut(per, begin, change, duration, 0);

            Control.mySceneManager.mainCameraScript.SetAngleY(fCameraAngleY);

            if (per > duration)
            {
                autoMove = false;

                // Normalizes the target. Examples: 270 + 90 = 360 becomes 0, and -90 - 90 = -180
                // stays -180, because C# % keeps the sign of the dividend. Results therefore lie
                // between -359 and 359.
                if (iTargetAngleY < -MAX_ANGLE)
                {
                    iTargetAngleY += MAX_ANGLE;
                }

                iTargetAngleY %= MAX_ANGLE;

                iOrigionAngleY = iTargetAngleY;
                // The normalized target becomes the new origin, and the camera is set exactly to
                // it.
                fCameraAngleY = iOrigionAngleY;
                Control.mySceneManager.mainCameraScript.SetAngleY(iOrigionAngleY);

                return true;
            }

            return false;
        }

        if (Control.inputManager.GetMouseButtonDown(0))
        {
            startPos = Control.inputManager.MousePosition;
            isTouch = true;
            fSumDelta = 0;
        }
        else if (Control.inputManager.GetMouseButton(0))
        {
            if (isTouch)
            {
                currPos = Control.inputManager.MousePosition;
                // Horizontal pixel movement, scaled by frame time, 5 and Utils.scaleX, gives
                // degrees. startPos moves to currPos after each accepted step, so fDelta is the
                // movement of one frame.
                fDelta = (currPos.x - startPos.x) * Time.deltaTime * 5 / Utils.scaleX;

                // A step that would take the total drag past 45 degrees either way is dropped, and
                // startPos is kept. The next frame then measures from the older point.
                if (Mathf.Abs(fSumDelta + fDelta) < MAX_MOVE_ANGLE)
                {
                    fCameraAngleY += fDelta;
                    fSumDelta += fDelta;
                    Control.mySceneManager.mainCameraScript.SetAngleY(fCameraAngleY);
                    startPos = currPos;
                }
            }
        }
        else if (Control.inputManager.GetMouseButtonUp(0))
        {
            if (isTouch)
            {
                fStartTime = Time.time;
                begin = fCameraAngleY;

                // Release decides the snap. A total drag beyond 30 degrees turns 90 degrees in the
                // drag's direction; otherwise the camera returns to the origin. Example: origin 0
                // and a drag of +35 give target 90, so the tween's change is 90 - 35 = 55.
                if (Mathf.Abs(fSumDelta) > TURN_ANGLE)
                {
                    iTargetAngleY = iOrigionAngleY + (fSumDelta > 0 ? TURN_ANGLE_PER : -TURN_ANGLE_PER);
                }
                else
                {
                    iTargetAngleY = iOrigionAngleY;
                }

                change = iTargetAngleY - fCameraAngleY;

                autoMove = true;
            }

            // Cleared on every release, including releases with no matching press.
            isTouch = false;
        }

        return false;
    }

    /// <summary>
    /// MAX_MOVE_ANGLE caps one drag, TURN_ANGLE is the drag needed to commit a turn, and
    /// TURN_ANGLE_PER is the size of each turn. MAX_ANGLE wraps the target.
    /// </summary>
    private const int MAX_ANGLE = 360;
    private const int MAX_MOVE_ANGLE = 45;
    private const int TURN_ANGLE = 30;
    private const int TURN_ANGLE_PER = 90;
}

/// <summary>
/// Settings panel. Each check button flips a Config flag, then reads the flag back to draw its
/// check image.
/// </summary>
public class UISettingItem : UIBaseItem
{
    private Button btn_backToTown;
    private Image music_flag;
    private Image sound_flag;
    private Image showquestion_flag;
    private Button btn_music;
    private Button btn_sound;
    private Button btn_next_question;

    public UISettingItem(IGUI gui, Transform trans)
        : base(gui, trans)
    {
        btn_backToTown = GameTools.GetComponent<Button>(trans, "Btn_fanhui");

        music_flag = GameTools.GetComponent<Image>(trans, "Img_gouxuan_yinyue");
        // Each check image starts from its current Config flag.
        music_flag.enabled = Config.isMusic;
        sound_flag = GameTools.GetComponent<Image>(trans, "Img_gouxuan_yinxiao");
        sound_flag.enabled = Config.isSoundEffect;
        showquestion_flag = GameTools.GetComponent<Image>(trans, "Img_gouxuan_xiaceng");
        showquestion_flag.enabled = Config.isShowQuestionWhenGoToNext;

        GameTools.GetComponent<Text>(trans, "Txt_yinyue").text = S._("音乐");
        GameTools.GetComponent<Text>(trans, "Txt_yinxiao").text = S._("音效");
        GameTools.GetComponent<Text>(trans, "Txt_xiacengxunwen").text = S._("前往地宫下一层前询问");

        btn_music = GameTools.GetComponent<Button>(trans, "Btn_gouxuan_yinyue");
        btn_sound = GameTools.GetComponent<Button>(trans, "Btn_gouxuan_yinxiao");
        btn_next_question = GameTools.GetComponent<Button>(trans, "Btn_gouxuan_xiaceng");

        btn_backToTown.GetComponentInChildren<Text>().text = S._("返回主城");

        // Plays the click sound, then asks for confirmation through a QuestionGUI instead of
        // leaving at once.
        btn_backToTown.onClick.AddListener(() =>
        {
            Control.audioManager.PlaySound("ui/yx_anniu", 0f, 0f);
            Control.guiManager.OpenGUI(new QuestionGUI(S._("本次探险进度将会丢失，确定返回主城吗？"), new BackToTownQuestion(-1, false)));
            GpDeviceInterface.PlayInterstital(-1, -1);
        });
        // Visibility is set once, at construction, from PlayerManager.IsInFuben, and this class
        // never updates it later.
        btn_backToTown.gameObject.SetActive(PlayerManager.IsInFuben);

        btn_music.onClick.AddListener(() =>
        {
            Control.audioManager.PlaySound("ui/yx_anniu", 0f, 0f);
            // The image is refreshed from Config after the setter runs, so it shows the stored
            // value.
            Config.SetIsMusic(!Config.isMusic);
            music_flag.enabled = Config.isMusic;
        });

        btn_sound.onClick.AddListener(() =>
        {
            Control.audioManager.PlaySound("ui/yx_anniu", 0f, 0f);
            Config.SetIsSoundEffect(!Config.isSoundEffect);
            sound_flag.enabled = Config.isSoundEffect;
        });

        btn_next_question.onClick.AddListener(() =>
        {
            Control.audioManager.PlaySound("ui/yx_anniu", 0f, 0f);
            Config.SetIsShowQuestionWhenGoToNext(!Config.isShowQuestionWhenGoToNext);
            showquestion_flag.enabled = Config.isShowQuestionWhenGoToNext;
        });
    }
}
