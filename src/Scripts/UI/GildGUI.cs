/*
 * A full-screen gilding screen: the player drags one prop from the package list into a single
 * slot, and a button raises that prop's quality to 2. DragDropController calls OnBeginDrag and
 * OnDrop. iCurrDragDir carries the drag direction from the start of a drag to the drop. A drop
 * either puts the dragged prop into mainProp through PropsManager or sends mainProp back to the
 * package. The gild button depends on mainProp and hadFinishGild and shows only while a prop below
 * quality 2 sits in the slot and no gild has happened yet. Close frees the helper items and
 * returns any unequipped prop still in the slot.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class GildGUI : IGUI
{
    UIPackageItem packageItem;
    UIPropsInfoItem propsInfoItem;
    DragDropController dragDropController;
    RectTransform outRect;
    Vector2 clickPos;

    UIPackagePropItem mainItem;
    Props mainProp;

    /// <summary>
    /// OnBeginDrag resets this at the start of every drag, and the package branch sets it through a
    /// ref argument, so a drop whose drag never started stays at -1 and is ignored.
    /// </summary>
    int iCurrDragDir = -1; // -1:空闲，0炼金区到背包 1背包到炼金区
    Button btn_gild;
    Transform gildMoudle;
    GameObject gildTable;
    /// <summary>
    /// Set when a gild succeeds and never cleared in this class, so each instance allows one gild.
    /// </summary>
    bool hadFinishGild;
    Transform effect_trans;
    /// <summary>
    /// Filled through a ref argument by packageItem.OnBeginDrag and read later by OnDrop.
    /// </summary>
    Props dragProps;

    public GildGUI(GameObject game)
    {
        gildTable = game;
    }

    public override void Init()
    {
        iUiId = GUIDef.GUI_GildGUI;
        isFullScreen = true;
        // Paired with FreeEquipmentIcon in Close.
        PlayerManager.LoadEquipmentIcon();
        gildMoudle = trans.FindChild("GildMoudle");
        propsInfoItem = new UIPropsInfoItem(this, trans.FindChild("PropsInfoItem"));
        packageItem = new UIPackageItem(this, trans.FindChild("PackageItem"), propsInfoItem,true);
        packageItem.InitAttr(true, false);

        dragDropController = trans.GetComponent<DragDropController>();
        // Both drag callbacks are wired here, so drags go through this class instead of the
        // package item directly.
        dragDropController.ModifyArea();
        dragDropController.onBeginDrag = OnBeginDrag;
        dragDropController.onDrop = OnDrop;
        GameTools.GetComponent<Text>(gildMoudle, "Txt_dujin").text = S._("点铁成金");

        if (gildTable != null)
        {
            effect_trans = gildTable.transform.FindChild("texiao");
        }
        Transform tempTrans = gildMoudle.FindChild("GildArea");
        mainItem = new UIPackagePropItem(this, tempTrans.FindChild("MainProp"));
        outRect = GameTools.GetComponent<RectTransform>(trans, "outRect");

        Control.mySceneManager.mainCameraScript.FixedUIView(1f, 0.8f, 6f);

        btn_gild = GameTools.GetComponent<Button>(gildMoudle, "Btn_dianshichengjin");
        // Hidden until OnDrop places a prop below quality 2 in the slot.
        btn_gild.gameObject.SetActive(false);
        btn_gild.onClick.AddListener(() =>
        {
            // Quality 2 or higher counts as already gilded, so the button only shows a tip.
            if (mainProp.Quality >= 2)
            {
                // 直接是金装
                Control.guiManager.OpenGUI(new TipsInfoGUI(2f, S._("不需要炼金")));
            }
            else
            {
                // Stops a second click from reporting missions and achievements again.
                if (hadFinishGild)
                    return;
                else
                {
                    RewardManager.CheckMissionCondition(TaskType.EGild, mainProp.strName, 1);
                    RewardManager.CheckAchieveMiisionCondition(AchievementType.EGild, 1, 0);

                    if (mainProp.iBigType == EPropType.Equipment)
                        RewardManager.CheckAchieveMiisionCondition(AchievementType.EGetGoldenEquipment, 1, mainProp.iTempleteId);

                    hadFinishGild = true;
                    btn_gild.gameObject.SetActive(false);

                    if (effect_trans != null)
                        effect_trans.gameObject.SetActive(false);
                    // The gild itself only sets Quality to 2, then refreshes the info panel and
                    // the slot's quality icon, indexing CommonTexture.QualityIcon by the new
                    // quality.
                    mainProp.Quality = 2;
                    propsInfoItem.ModifyProps(mainProp);
                    mainItem.SetQualityIcon(CommonTexture.QualityIcon[(int)mainProp.Quality]);
                    Control.audioManager.PlaySound("ui/sg_yx_shengji", 0f, 0f);
                    // Record.hadShowGildTips makes the longer dialog appear only on the first
                    // gild; later gilds show a short tip.
                    if (!Record.hadShowGildTips)
                    {
                        Record.hadShowGildTips = true;
                        Control.guiManager.OpenGUI(new QuestionGUI(S._("恭喜您！装备已炼金成功。"), null, true, null, null, 0, 0));
                    }
                    else
                    {
                        Control.guiManager.OpenGUI(new TipsInfoGUI(2f, S._("炼金成功!")));
                    }
                }
            }
        });
    }

    public override void Action()
    {
        if (gameObject == null || !isFocus)
        {
            // 此时不关闭GUI响应
            return;
        }

        if (Control.inputManager.GetMouseButtonUp(0))
        {
            clickPos = Control.inputManager.MousePosition;
            // A mouse release inside outRect closes the screen through GUIEvent(0).
            if (RectTransformUtility.RectangleContainsScreenPoint(outRect, clickPos))
                GUIEvent(0);
        }
    }

    bool OnBeginDrag(ref GameObject m_DraggingIcon, int index, int pos, Transform clickTrans)
    {
        iCurrDragDir = -1;
        // index:被拖对象 pos:炼金区或者背包区
        if (pos == DragDropController.DRAG_AREA)
        {
            // 背包拖的道具
            return packageItem.OnBeginDrag(ref m_DraggingIcon, index, ref iCurrDragDir, ref dragProps);
        }
        else
        {
            // 炼金区拖的物品
            if (mainProp == null)
                return false;
            // Dragging out of the slot builds a temporary icon under Canvas, placed as the last
            // sibling so it draws on top, with raycastTarget off so the icon itself does not catch
            // pointer raycasts.
            iCurrDragDir = 0;
            m_DraggingIcon = new GameObject("icon");
            m_DraggingIcon.transform.SetParent(Canvas.transform, false);
            m_DraggingIcon.transform.SetAsLastSibling();

            RawImage temp = m_DraggingIcon.AddComponent<RawImage>();
            temp.raycastTarget = false;
            temp.texture = dragProps.icon;
            temp.SetNativeSize();

            return true;
        }
    }

    void OnDrop(int index, int pos)
    {
        // A drop with no started drag is ignored.
        if (iCurrDragDir < 0)
            return;
        if (iCurrDragDir == 1)
        {
            // 背包到炼金
            if (pos != DragDropController.DROP_AREA)
            {
                // 如果不是向炼金区域拖，则无视
                Debuger.Log("背包间拖无效");
                return;
            }
            // Props of type EOther or ESundries cannot be placed in the slot.
            if (dragProps.iBigType == EPropType.EOther || dragProps.iBigType == EPropType.ESundries)
            {
                return;
            }
            // PropsManager receives the current slot prop and the dragged one and returns what the
            // slot should hold. The info panel is refreshed now and again in the callback after
            // the slot item's attributes are updated.
            mainProp = PropsManager.HandleEnchantOrGildPropsChange(mainProp, dragProps);
            propsInfoItem.ModifyProps(mainProp);
            UIPackagePropItem.ModifyGameItemAttr(iUiId, mainItem, mainProp, () =>
            {
                propsInfoItem.ModifyProps(mainProp);
            }, false);

            if (!hadFinishGild && mainProp.Quality < 2)
                btn_gild.gameObject.SetActive(true);
            else
                btn_gild.gameObject.SetActive(false);

            // The package list is refreshed with focusEquipment pointing at the slot prop only
            // when that prop is equipped.
            if (!mainProp.hadEquipment)
                UIPackageItem.focusEquipment = null;
            else
                UIPackageItem.focusEquipment = mainProp;

            packageItem.ModifyPropsList();
        }
        else
        {
            // 炼金到背包
            if (pos == DragDropController.DROP_AREA)
            {
                Debuger.Log("炼金区域无效");
                return;
            }
            // When the slot prop is dragged back, an unequipped prop is handed back through
            // HandleGetProps. An equipped prop stays where it is, and only the focus is cleared.
            mainItem.Nonuse();
            btn_gild.gameObject.SetActive(false);
            if (!mainProp.hadEquipment)
                PropsManager.HandleGetProps(mainProp, false, string.Empty);
            else
            {
                UIPackageItem.focusEquipment = null;
                packageItem.ModifyPropsList();
            }

            mainProp = null;
        }
        Control.audioManager.PlaySound("ui/yx_tuozhuai", 0f, 0f);
    }

    public override void GUIEvent(int eventType)
    {
        // 点击背景退出炼金界面
        switch (eventType)
        {
            case 0:
                Control.guiManager.CloseGUI(iUiId);
                break;
            // Event 103 opens the store.
            case 103:
                Control.guiManager.OpenGUI(new StoreGUI(null));
                break;
        }
    }

    /// <summary>
    /// Returns only an unequipped slot prop. An equipped prop is left in mainProp.
    /// </summary>
    public void HandleTempProp()
    {
        if (mainProp != null)
        {
            if (!mainProp.hadEquipment)
            {
                PropsManager.HandleGetProps(mainProp, false, string.Empty);
                mainProp = null;
                mainItem.Nonuse();
                btn_gild.gameObject.SetActive(false);
            }
        }
    }

    public override void Open()
    {
        base.Open();
        Control.audioManager.PlaySound("ui/yx_jiemian", 0f, 0f);
    }

    public override void Close()
    {
        // The slot prop is returned after the helper items are freed and before the focus is
        // cleared.
        propsInfoItem.Free();
        packageItem.Free();
        HandleTempProp();
        UIPackageItem.focusEquipment = null;
        PlayerManager.FreeEquipmentIcon();
        Control.audioManager.PlaySound("ui/yx_jiemian", 0f, 0f);
    }
}
