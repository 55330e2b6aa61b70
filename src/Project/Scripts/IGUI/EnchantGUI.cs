/*
 * Drives an enchanting screen: the player drags an equipment item into a main slot and up to three
 * enchant materials into extra slots, sees the possible attribute results with their rates, and
 * presses a button to enchant. Init wires the package list and the DragDropController callbacks.
 * OnBeginDrag records where a drag started and which Props it carries, and OnDrop moves that Props
 * between the package and the slots. Every slot change ends in CheckEnchantConditon, which asks
 * PropsManager for the affect list and the cost and shows or hides the button. A button press
 * starts a result animation, Action polls it to its end, then FinishEnchant charges energy and
 * clears the materials; Close hands any items still held in slots back to the package.
 */
using ComponentEngine;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class EnchantGUI : IGUI
{
    UIPackageItem packageItem;

    UIPropsInfoItem propsInfoItem;

    DragDropController dragDropController;
        #region UI物件 

    UIPackagePropItem mainItem;

    UIPackagePropItem[] additionItem;

    Button btn_enchant;

    RectTransform outRect;
    Vector2 clickPos;
    #endregion

    #region UI物件2
    Text txt_des;
    Text txt_consume;
    Transform enchantMoudle;
    Transform enchantResultTrans;
    Image img_enchant_result;
    Text txt_enchant_result;
    Animation enchantResultAnimation;
    UIEnchantAttrItem[] uiEnchantAttrItem;
    UIEnchantRateItem[] uiEnchantRateItem;
    
    #endregion

    #region 業務邏輯
    /// <summary>
    /// Number of material slots; sizes enchantPropList and additionItem, and material array index i
    /// matches drag slot index i+1.
    /// </summary>
    const int MAX_ADDITION_COUNT = 3;
    /// <summary>
    /// Number of attribute and rate rows; Init reads exactly this many children from AttrList and
    /// EnchantRate, so both transforms need at least six children.
    /// </summary>
    const int MAX_ATTR_COUNT = 6;
 
    /// <summary>
    /// Equipment in the main slot, or null when empty. When its hadEquipment is false it has been
    /// removed from the package with DelProp and is handed back with HandleGetProps when replaced,
    /// dragged out or the screen closes.
    /// </summary>
    Props mainProp;
    /// <summary>
    /// Holds the cost XORed with RandomValue; read and write it only through ConsumeValue.
    /// </summary>
    int consumValue;
    int RandomValue;

	/// <summary>
	/// Slot index last written by OnDrop, used there only as a working index.
	/// </summary>
	int enchantPropIndex;
	/// <summary>
	/// Material per slot, null when empty; Close sets the array itself to null, so nothing may use
	/// it after closing.
	/// </summary>
	Props[] enchantPropList;

    /// <summary>
    /// Result of the last CheckEnchantEuipment call, passed as is to EnchantEquipment; the
    /// no-material case does not reset it, but that case also hides the button.
    /// </summary>
    List<EnchantAffect> affectList;
    /// <summary>
    /// Full width of the rate bar area, read from txt_des in Init before the first check.
    /// </summary>
    float enchantRateAreaWidth;

    Color failed_color = new Color(0.33f, 0.04f, 0.04f);
    Color success_color = new Color(0.19f, 0.56f, 0.94f);

    string enchant_clip = "enchant_result";

    /// <summary>
    /// Cached state of the result clip; ClampForever holds it on its last frame so its time can
    /// reach length, which Action polls.
    /// </summary>
    AnimationState enchant_animation_state;
    ///<summary>
    /// 附魔成功
    ///</summary>
    bool enchant_success;
    /// <summary>
    /// Set when a result clip starts and cleared by Action when it ends; button presses in between
    /// are ignored.
    /// </summary>
    bool is_playing_animation;

    //拖动目标属性
    Props dragProps;
    //拖动位置：装备栏?附魔栏？武器栏？
    int iCurrDragDir = -1;
    /// <summary>
    /// Drag source: 0 is the main slot and 1 to 3 are material slots; for package drags it is the
    /// package index.
    /// </summary>
    int iDragIndex;
    #endregion

    public override void Init()
    {
        iUiId = GUIDef.GUI_EnchantGUI;
        isFullScreen = true;

        // Mask for ConsumeValue, fixed for the life of this screen; XOR with the same mask twice
        // gives back the original, so a cost of 120 stored as 120^mask reads back as 120.
        RandomValue = Random.Range(0, 5000);

        PlayerManager.LoadEquipmentIcon();
        // Goes through the setter so consumValue holds 0^RandomValue rather than a raw 0.
        ConsumeValue = 0;
        enchantMoudle = trans.FindChild("EnchantMoudle");

        #region 調用pkg公共方法與物件
        propsInfoItem = new UIPropsInfoItem(this, trans.FindChild("PropsInfoItem"));
        packageItem = new UIPackageItem(this, trans.FindChild("PackageItem"), propsInfoItem, true);
        packageItem.InitAttr(true, false);
        //初始化拖拉逻辑
        dragDropController = trans.GetComponent<DragDropController>();
        // DragDropController calls OnBeginDrag and OnDrop for drags on this screen, both from the
        // package area and from the enchant slots.
        dragDropController.ModifyArea();
        dragDropController.onBeginDrag = OnBeginDrag;
        dragDropController.onDrop = OnDrop;
        #endregion

        #region 取得UI本身元件
        txt_des = GameTools.GetComponent<Text>(enchantMoudle, "Txt_fangrucailiao");
        outRect = GameTools.GetComponent<RectTransform>(trans, "outRect");
        #endregion

        #region 物件取得與文字設定
        txt_consume = GameTools.GetComponent<Text>(enchantMoudle, "Txt_xiaohao");
        Text txt = GameTools.GetComponent<Text>(enchantMoudle, "Txt_fumo");
        txt.text = S._("附魔");
        btn_enchant = GameTools.GetComponent<Button>(enchantMoudle, "Btn_dianshichengjin");


        enchantResultTrans = GameTools.GetComponent<Transform>(enchantMoudle, "EnchantResult");
        img_enchant_result = GameTools.GetComponent<Image>(enchantResultTrans, "Img_Result");
        txt_enchant_result = GameTools.GetComponent<Text>(enchantResultTrans, "Txt_Result");
        enchantResultAnimation = enchantResultTrans.GetComponent<Animation>();
        if (enchantResultAnimation != null)
        {
            // Needs the clip named by enchant_clip; the state is cached so Action can read its
            // time.
            enchant_animation_state = enchantResultAnimation[enchant_clip];
            enchant_animation_state.wrapMode = WrapMode.ClampForever;
        }
        // Stays hidden until a button press shows the outcome.
        enchantResultTrans.gameObject.SetActive(false);

        enchantPropList = new Props[MAX_ADDITION_COUNT];

        additionItem = new UIPackagePropItem[MAX_ADDITION_COUNT];
        uiEnchantAttrItem = new UIEnchantAttrItem[MAX_ATTR_COUNT];
        uiEnchantRateItem = new UIEnchantRateItem[MAX_ATTR_COUNT];
        Transform attrListTrans = enchantMoudle.FindChild("AttrList");
        Transform enchantRateTrans = enchantMoudle.FindChild("EnchantRate");
        for (int i = 0; i < MAX_ATTR_COUNT; i++)
        {
            uiEnchantAttrItem[i] = new UIEnchantAttrItem(attrListTrans.GetChild(i));
            uiEnchantAttrItem[i].Nonuse();
        }
        for (int i = 0; i < MAX_ATTR_COUNT; i++)
        {
            uiEnchantRateItem[i] = new UIEnchantRateItem(enchantRateTrans.GetChild(i));
            uiEnchantRateItem[i].Nonuse();
        }

        Transform enchantArea = enchantMoudle.FindChild("EnchantArea");

        #region 主要道具與附加道具相關
        mainItem = new UIPackagePropItem(this, enchantArea.FindChild("MainProp"));
        additionItem[0] = new UIPackagePropItem(this, enchantArea.FindChild("FirEnchant"));
        additionItem[1] = new UIPackagePropItem(this, enchantArea.FindChild("SecEnchant"));
        additionItem[2] = new UIPackagePropItem(this, enchantArea.FindChild("ThrEnchant"));

        #endregion
        // EnchantEquipment gets mainProp by ref and may replace it; the outcome sets the result
        // colour and label, while charging energy and clearing slots wait for FinishEnchant once
        // the clip ends.
        btn_enchant.onClick.AddListener(()=>
        {
            if (is_playing_animation)
                return;
            {
                enchant_success = false;
                if (PropsManager.EnchantEquipment(ref mainProp, affectList))
                {
                    enchant_success = true;
                    img_enchant_result.color = success_color;
                    txt_enchant_result.text = mainProp.enchantAttr.ToString("{0}:{1}");
                }
                else
                {
                    img_enchant_result.color = failed_color;
                    txt_enchant_result.text = S._("附魔失败!!");
                }
                enchantResultTrans.gameObject.SetActive(true);
                enchantResultAnimation.Play(enchant_clip);
                is_playing_animation = true;
            }
        });
        #endregion
        //這邊去抓 字的寬
        enchantRateAreaWidth = txt_des.rectTransform.rect.width;

        // mainProp is still null here, so this hides the button and shows the prompt to add
        // equipment.
        CheckEnchantConditon();

        Control.mySceneManager.mainCameraScript.FixedUIView(1f, 0.8f, 6f);
    }

    /// <summary>
    /// Recomputes the preview after any slot change. With no equipment or no materials it shows a
    /// prompt and hides the button; otherwise it lays out one attribute row and one rate bar per
    /// affect, end to end along the bar area, and sets the cost.
    /// </summary>
    void CheckEnchantConditon()
    {
        enchantResultTrans.gameObject.SetActive(false);

        if(mainProp == null)
        {
            txt_des.text = S._("请放入装备");

            ShowEnchantInfo(false);
            return;
        }
        // Rows are cleared only here; the missing-equipment case above returns before this point
        // and leaves the rows as they were.
        if(enchantPropList[0] == null && enchantPropList[1] == null && enchantPropList[2] == null)
        {
            txt_des.text = S._("请放入附魔材料");

            ShowEnchantInfo(false);
            for (int i = 0; i < uiEnchantAttrItem.Length; i++)
            {
                uiEnchantAttrItem[i].Nonuse();
                uiEnchantRateItem[i].Nonuse();
            }

            return;
        }

        int consumInt = 0;
        float attrWidth = 0;
        float xPos=0;
        // Fills consumInt with the cost; a null list leaves every row untouched, but the cost and
        // button are still shown.
        affectList = PropsManager.CheckEnchantEuipment(mainProp, enchantPropList, ref consumInt);
        if(affectList != null)
        { 
            for (int i = 0; i < uiEnchantAttrItem.Length; i++)
            {
                // Rows beyond the affect count are hidden; affects beyond six get no row.
                if(i >= affectList.Count)
                {
                    uiEnchantAttrItem[i].Nonuse();
                    uiEnchantRateItem[i].Nonuse();
                    continue;
                }
                uiEnchantAttrItem[i].Active();
                uiEnchantAttrItem[i].SetAttr(affectList[i].ToString());
                uiEnchantRateItem[i].Active();
                // iShowRate is in tenths of a percent: 250 shows as 25% and gives a bar 0.25 of
                // the area width below; each bar starts where the previous one ended, so rates
                // summing to 1000 fill the area exactly.
                uiEnchantRateItem[i].SetAttr(string.Format("{0}%", affectList[i].iShowRate * 0.1f));
                attrWidth = enchantRateAreaWidth * affectList[i].iShowRate * 0.001f;
                uiEnchantRateItem[i].SetWidth(attrWidth);
                uiEnchantRateItem[i].SetX(xPos);

                xPos += attrWidth;

            }
        }
        ConsumeValue = consumInt;
        txt_consume.text = ConsumeValue.ToString();
        ShowEnchantInfo(true);
    }

    /// <summary>
    /// Setter and getter XOR with the same mask, so the getter returns what the setter received.
    /// </summary>
    int ConsumeValue
    {
        get { return consumValue ^ RandomValue; }
        set { consumValue = value ^ RandomValue; }
    }

    /// <summary>
    /// Shows prop in the given slot and in the info panel, and also hands ModifyGameItemAttr a
    /// callback that refreshes the info panel with the same prop.
    /// </summary>
    void ModifyGameItemAttr(UIPackagePropItem item, Props prop)
    {
        UIPackagePropItem.ModifyGameItemAttr(iUiId,item, prop, () =>
        {
            propsInfoItem.ModifyProps(prop);
        });
        propsInfoItem.ModifyProps(prop);
        item.SetSelected(true);
    }

    /// <summary>
    /// With active false it shows the prompt text and hides the cost and button. With active true
    /// the button appears only if current energy covers ConsumeValue; otherwise a two-second tip
    /// opens, and since every check runs this, each slot change while short of energy opens another
    /// tip.
    /// </summary>
    void ShowEnchantInfo(bool active)
    {
        if(!active)
        {
            btn_enchant.gameObject.SetActive(false);
            txt_consume.enabled = false;
            txt_des.enabled = true;
        }
        else
        {
            txt_des.enabled = false;
            if(PlayerManager.currPlayerFightAttr.iCurrEnergy >= ConsumeValue)
                btn_enchant.gameObject.SetActive(true);
            else
            {
                btn_enchant.gameObject.SetActive(false);
                Control.guiManager.OpenGUI(new TipsInfoGUI(2f, S._("魔法值不足!!")));
            }
            txt_consume.enabled = true;
        }

    }

    /// <summary>
    /// Returns false to cancel the drag. Package drags go to packageItem, which fills iCurrDragDir
    /// and dragProps by ref; slot drags set iCurrDragDir to 0 and build a floating icon under the
    /// canvas from the slot's prop. An empty slot cancels the drag.
    /// </summary>
    bool OnBeginDrag(ref GameObject m_DraggingIcon, int index, int pos, Transform clickTrans)
    {
        iCurrDragDir = -1;
        iDragIndex = index;
        if (pos == DragDropController.DRAG_AREA)
        {
            return packageItem.OnBeginDrag(ref m_DraggingIcon, index, ref iCurrDragDir, ref dragProps);
        }
        else
        {
            if(iDragIndex == 0)
            {
                if (mainProp == null)
                    return false;

                dragProps = mainProp;
            }
            else
            {
                // Slot index 1 to 3 maps to material array index 0 to 2.
                if (enchantPropList[index - 1] == null)
                    return false;
                dragProps = enchantPropList[index - 1];
            }
            iCurrDragDir = 0;

            m_DraggingIcon = new GameObject("icon");
            m_DraggingIcon.transform.SetParent(Canvas.transform, false);
            // As last sibling the icon draws above the rest of the canvas.
            m_DraggingIcon.transform.SetAsLastSibling();
            RawImage image = m_DraggingIcon.AddComponent<RawImage>();

            // Prevent the icon from blocking mouse raycasts
            image.raycastTarget = false;
            image.texture = dragProps.icon;
            image.SetNativeSize();
            return true;
        }

    }

    /// <summary>
    /// Uses the state left by OnBeginDrag. iCurrDragDir -1 means no valid drag; this class only
    /// ever sets -1 or 0, so 1 comes from packageItem. Package items must land in the enchant area
    /// and slot items outside it.
    /// </summary>
    void OnDrop(int index, int pos)
    {
        if (iCurrDragDir < 0)
            return;
        if (iCurrDragDir == 1)
        {
            if (pos != DragDropController.DROP_AREA)
            {
                Debuger.Log("背包间拖无效");
                return;
            }
            // Equipment always goes to the main slot, whatever slot index it was dropped on.
            if (dragProps.iBigType == EPropType.Equipment)
            {
                //手動做移動道具檢查
                if(mainProp != null)
                {
                    // An unequipped previous item goes back to the package; an equipped one stays
                    // where it is.
                    if(!mainProp.hadEquipment)
                    {
                        PropsManager.HandleGetProps(mainProp, false);
                    }
                }
                mainProp = dragProps;

                ModifyGameItemAttr(mainItem, mainProp);
                // Unequipped items leave the package while in the slot; equipped ones stay and are
                // marked as focusEquipment instead.
                if (!mainProp.hadEquipment)
                {
                    UIPackageItem.focusEquipment = null;
                    PropsManager.DelProp(dragProps);
                }
                else
                {
                    UIPackageItem.focusEquipment = mainProp;
                }
                packageItem.ModifyPropsList();
            }
            else if(dragProps.iBigType == EPropType.EEnchant)//附魔
            {
                if (index != 0)//辅助装备
                {
                    enchantPropIndex = index-1;
                    //相同物品 -> 不動作
                    if (enchantPropList[enchantPropIndex] != null && enchantPropList[enchantPropIndex].iTempleteId == dragProps.iTempleteId)
                        return;

                    // HandleEnchantOrGildPropsChange gets the old occupant and the dragged
                    // material and returns what the slot now holds.
                    enchantPropList[enchantPropIndex] = PropsManager.HandleEnchantOrGildPropsChange(enchantPropList[enchantPropIndex], dragProps);
                    ModifyGameItemAttr(additionItem[enchantPropIndex], enchantPropList[enchantPropIndex]);
                }
                else //附加道具的 界面按鈕按下
                {
                    // Dropping a material on the main slot fills the first empty material slot;
                    // with all three full nothing is placed, but the sound and recheck still run.
                    for (int i = 0; i < enchantPropList.Length; i++)
                    {
                        if(enchantPropList[i] == null)
                        {
                            enchantPropIndex = i;
                            enchantPropList[enchantPropIndex] = PropsManager.HandleEnchantOrGildPropsChange(enchantPropList[enchantPropIndex], dragProps);
                            ModifyGameItemAttr(additionItem[enchantPropIndex], enchantPropList[enchantPropIndex]);
                            break;
                        }
                  
                    }
                }
            }
        }
        else
        {
            if (pos == DragDropController.DROP_AREA)
            {
                Debuger.Log("附魔区域无效");
                return;
            }
            // Dragging the main item out: an unequipped one goes back to the package, an equipped
            // one only loses its focus mark.
            if(iDragIndex == 0)
            {
                mainItem.Nonuse();
                if(!mainProp.hadEquipment)
                {
                    PropsManager.HandleGetProps(mainProp, false);
                }
                else
                {
                    UIPackageItem.focusEquipment = null;
                    packageItem.ModifyPropsList();
                }
                mainProp = null;
            }
            else
            {
                // Materials go back to the package before the slot is cleared.
                PropsManager.HandleGetProps(enchantPropList[iDragIndex - 1], false);
                enchantPropList[iDragIndex - 1] = null;
                additionItem[iDragIndex - 1].Nonuse();
            }
        }
        //撥放音樂
        Control.audioManager.PlaySound("ui/yx_tuozhuai");

        // Every completed drop ends here, so the preview, cost and button match the new slots.
        CheckEnchantConditon();
    }

    public override void GUIEvent(int eventType)
    {
        switch (eventType)
        {
            case Constant.GUIEVENT_CLOSE:
                Control.guiManager.CloseGUI(iUiId);
                break;
            // Opens a StoreGUI for this event code.
            case 103:
                Control.guiManager.OpenGUI(new StoreGUI(null));
                break;
        }
    }
    #region
    /// <summary>
    /// Called once by Action when the result clip ends. Energy is charged on success and failure
    /// alike, the material slots are emptied without HandleGetProps, and all rows are cleared.
    /// After success the button is hidden; after failure the recheck finds no materials and shows
    /// the material prompt.
    /// </summary>
    void FinishEnchant()
    {
        if (enchant_success)
        {
            Control.audioManager.PlaySound("ui/sg_yx_shengji");

            //檢查任務與成就
            RewardManager.CheckMissionCondition(TaskType.EEnchant, mainProp.strName, 1);
            RewardManager.CheckAchieveMiisionCondition(AchievementType.EEnchant, 1);
        }

        //屬性
        PlayerManager.currPlayerFightAttr.ChangeAttribute(ComponentEngine.EnumAttrType.iCurEnergy, -ConsumeValue);
        propsInfoItem.ModifyProps(mainProp);
        for (int i = 0; i < enchantPropList.Length; i++)
        {
            additionItem[i].Nonuse();
            enchantPropList[i] = null;
        }
        for (int i = 0; i < uiEnchantAttrItem.Length; i++)
        {
            uiEnchantAttrItem[i].Nonuse();
        }
        for (int i = 0; i < uiEnchantRateItem.Length; i++)
        {
            uiEnchantRateItem[i].Nonuse();
        }
        // Stopping the clip lets the next press start it afresh; Action also resets its time.
        enchantResultAnimation.Stop();
        if(enchant_success == true) 
        {
            ShowEnchantInfo(false);
        }
        else
        {
            CheckEnchantConditon();
        }
    }
    #endregion
    /// <summary>
    /// Hands back every item held only by the slots: all materials, plus the main item when it is
    /// not equipped. An equipped main item stays in mainProp.
    /// </summary>
    public void HandleTempProp()
    {
		for (int i = 0; i < enchantPropList.Length; i++)
		{
			if (enchantPropList[i] != null)
			{
				PropsManager.HandleGetProps(enchantPropList[i],false);
				enchantPropList[i] = null;
				additionItem[i].Nonuse();
			}
		}
        if (mainProp != null && !mainProp.hadEquipment)
        {
            PropsManager.HandleGetProps(mainProp, false);
            mainProp = null;
            mainItem.Nonuse();
        }
    }

    public override void Open()
    {
        base.Open();
        Control.audioManager.PlaySound("ui/yx_jiemian");
    }

    public override void Close()
    {
        propsInfoItem.Free();
        packageItem.Free();

        // Must run before enchantPropList is set to null below, since it walks that array.
        HandleTempProp();

        PlayerManager.FreeEquipmentIcon();
        enchantPropList = null;
        UIPackageItem.focusEquipment = null;
        // Recomputes player attributes on close, since enchanting may have changed the main item.
        Control.playerManager.CalcPlayersAttr(ref PlayerManager.currPlayer);

        Control.audioManager.PlaySound("ui/yx_jiemian");
    }

    public override void Action()
    {
        if (gameObject == null)
            return;
        // Polled each frame; reaching length finishes the enchant once, because
        // is_playing_animation is cleared before FinishEnchant.
        if (is_playing_animation && enchant_animation_state != null)
        {
            if (enchant_animation_state.time >= enchant_animation_state.length)
            {
                is_playing_animation = false;
                FinishEnchant();
                enchant_animation_state.time = 0;
            }
        }
        // A left-button release inside outRect while this screen has focus closes it.
        if (isFocus && Control.inputManager.GetMouseButtonUp(0))
        {
            clickPos = Control.inputManager.MousePosition;
            if (RectTransformUtility.RectangleContainsScreenPoint(outRect,clickPos))
                GUIEvent(Constant.GUIEVENT_CLOSE);
        }
    }
}
