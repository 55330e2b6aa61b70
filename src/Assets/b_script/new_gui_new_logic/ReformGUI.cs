/*
 * Drives the equipment reform screen: a piece of equipment is dragged from the package panel into
 * a single slot, one of its assist attributes is chosen, and the reform button spends the shown
 * cost to rework that attribute. OnBeginDrag and OnDrop move props between the package and the
 * slot. ModifyGameItemAttr rebuilds the attribute rows for the prop in the slot, and
 * CheckReformConditon uses mainProp and iSelectedIndex to decide whether the cost and button or a
 * prompt text are shown. A prop taken from the package but not equipped is held only in mainProp,
 * so it is handed back to the package when it is replaced, dragged out, or when the screen closes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


[System.Serializable]
public class ReformGUI : IGUI
{
    private UIPackageItem packageItem = null;
    private UIPropsInfoItem propsInfoItem = null;

    //拖拽处理组件
    private DragDropController dragDropController = null;

    //外框范围
    private RectTransform outRect;
    //点击位置
    private Vector2 clickPos;

    //主要的物品
    private UIPackagePropItem mainItem;
    //主要的道具
    private Props mainProp;

    //洗炼按钮
    private Button btn_reform;

    //选中属性索引
    private int iSelectedIndex;

    //洗炼说明
    private Text txt_des;

    //消耗标签
    private Text txt_consume;

    //消耗标签
    private Text txt_consume_des;

    //消耗显示图片
    private Image img_consume;

    //属性子项储存列表
    private List<UIReformAttrItem> itemList;

    //属性组采用布的方式
    private UILayoutGroup attrLayoutGroup;

    //洗炼模块
    private Transform reformMoudle;

    //-----------------------
    //消耗物品类型
    private byte consumeType;
    //消耗值
    private int consumValue;
    
    /// <summary>
    /// Random key picked in Init; consumValue is stored XORed with it, and only ConsumeValue turns
    /// it back into the real cost.
    /// </summary>
    private int RandomValue;
    /// <summary>
    /// Applying XOR with the same key twice restores the value: with RandomValue 5, setting 10
    /// stores 15, and reading gives 15 ^ 5 = 10. A value set before Init picks the key would not
    /// decode correctly afterwards.
    /// </summary>
    private int ConsumeValue
    {
        get
        {
            return this.consumValue ^ RandomValue;
        }
        set
        {
            this.consumValue = value ^ RandomValue;
        }
    }

    /// <summary>
    /// Direction of the drag in progress: -1 for none and 0 for a drag from the reform slot, and
    /// OnDrop treats 1 as a drag out of the package. OnBeginDrag resets it on every drag, and
    /// packageItem sets it by ref.
    /// </summary>
    private int iCurrDragDir = -1;

    /// <summary>
    /// Builds the sub-panels and hooks up the drag callbacks and the reform button, then ends with
    /// CheckReformConditon so the screen opens in its empty-slot state.
    /// </summary>
    public override void Init()
    {
        iUiId = GUIDef.GUI_ReformGUI;
        isFullScreen = true;
        itemList = new List<UIReformAttrItem>();
        reformMoudle = trans.FindChild("ReformMoudle");

        //初始化图集
        PlayerManager.LoadEquipmentIcon();

        propsInfoItem = new UIPropsInfoItem(this, trans.FindChild("PropsInfoItem"));
        //初始化背包
        packageItem = new UIPackageItem(this, trans.FindChild("PackageItem"), propsInfoItem, true);
        packageItem.InitAttr(true, false);

        dragDropController = trans.GetComponent<DragDropController>();

        //修改拖拽区域
        dragDropController.ModifyArea();

        //打开拖拽
        dragDropController.onBeginDrag = OnBeginDrag;
        dragDropController.onDrop = OnDrop;

        // The key must exist before CheckReformConditon first writes ConsumeValue at the end of
        // Init.
        RandomValue = UnityEngine.Random.Range(0, 2000);
        outRect = GameTools.GetComponent<RectTransform>(trans, "outRect");
        txt_des = GameTools.GetComponent<Text>(reformMoudle, "Txt_miaoshuwenzi");
        txt_consume = GameTools.GetComponent<Text>(reformMoudle, "Txt_xiaohao");
        txt_consume_des = GameTools.GetComponent<Text>(reformMoudle, "Txt_huafei");
        txt_consume_des.text = S._("花费");
        GameTools.GetComponent<Text>(reformMoudle, "Txt_gaizao").text = S._("装备洗炼");
        img_consume = GameTools.GetComponent<Image>(reformMoudle, "Img_zuanshixiaohaotubiao");
        attrLayoutGroup = GameTools.GetComponent<UILayoutGroup>(reformMoudle, "Attr_List");

        //出来洗炼区域的主道具
        Transform reformArea = this.reformMoudle.FindChild("ReformArea");
        mainItem = new UIPackagePropItem(this, reformArea.FindChild("MainProp"));

        //初始化洗炼按钮
        this.btn_reform = GameTools.GetComponent<Button>(reformMoudle, "Btn_gaizaoanniu");
        // Order matters: the cost is checked before anything changes, then the equipment is
        // reworked, the cost is taken, and the slot is redrawn so that the rows and the cost
        // reflect the reworked prop.
        this.btn_reform.onClick.AddListener(delegate ()
        {
            Control.audioManager.PlaySound("ui/yx_anniu");
            // 首先检查道具和金钱是否满足
            if (!PropsManager.CheckHadEnoughProps(this.consumeType, this.ConsumeValue, true))
                return;

            // 执行洗炼
            PropsManager.RemouldEquipment(ref this.mainProp, this.iSelectedIndex);

            PropsManager.HandleUsePropsByTemplateId(this.consumeType, this.ConsumeValue, S._("洗炼装备"), true);

            // ModifyGameItemAttr reloads iSelectedIndex from the prop's iRemouldAssistAttrIndex,
            // so the rows shown next depend on what RemouldEquipment left in that field.
            this.ModifyGameItemAttr(this.mainItem, this.mainProp);

            CheckReformConditon();

            Statistics.OnMission(2, "洗炼装备", "成功");
            Control.guiManager.OpenGUI(new TipsInfoGUI(2f, S._("洗炼成功!")));
        });

        //外框
        outRect = GameTools.GetComponent<RectTransform>(trans, "outRect");

        Control.mySceneManager.mainCameraScript.FixedUIView(1f, 0.8f, 6f);

        CheckReformConditon();
    }

    /// <summary>
    /// Picks one of three states: no prop in the slot, no attribute chosen (iSelectedIndex -1), or
    /// ready, in which case the cost is fetched and shown along with the button.
    /// </summary>
    private void CheckReformConditon()
    {
        //首先检查是否放道具和是否选择属性
        if (this.mainProp == null)
        {
            txt_des.text = S._("请放入装备");
            this.ShowStrengthenInfo(false);
            return;
        }

        //检查是否选择洗炼的装备
        if (this.iSelectedIndex == -1)
        {
            txt_des.text = S._("选择一条辅助属性进行洗炼");
            this.ShowStrengthenInfo(false);
            return;
        }

        int consumeValue = 0;
        // consumeType and the local consumeValue come back by ref; the local reaches the field
        // only through ConsumeValue, so it is stored encoded.
        PropsManager.CheckRemouldConsume(this.mainProp, ref this.consumeType, ref consumeValue);

        // Keeps the type a valid index into EconomicIcon: with 3 icons, a returned type of 7
        // becomes 2, so the sprite lookup below cannot go out of range.
        this.consumeType = (byte)Mathf.Clamp((int)this.consumeType, 0, CommonTexture.EconomicIcon.Length - 1);
        // 能够洗炼显示消耗，按钮信息
        this.ConsumeValue = consumeValue;
        this.img_consume.sprite = CommonTexture.EconomicIcon[this.consumeType];
        this.txt_consume.text = this.ConsumeValue.ToString();
        this.ShowStrengthenInfo(true);

    }

    //显示消耗信息
    private void ShowStrengthenInfo(bool active)
    {
        // The cost text, cost icon and reform button are shown together, and the description text
        // is shown exactly when they are hidden.
        if (active)
        {
            this.btn_reform.gameObject.SetActive(true);
            this.txt_consume.enabled = true;
            this.txt_consume_des.enabled = true;
            this.img_consume.enabled = true;
            this.txt_des.enabled = false;
        }
        else
        {
            this.btn_reform.gameObject.SetActive(false);
            this.txt_consume.enabled = false;
            this.txt_consume_des.enabled = false;
            this.img_consume.enabled = false;
            this.txt_des.enabled = true;
        }
    }
    /// <summary>
    /// Skips input when the window is gone or unfocused. A press whose screen point lies inside
    /// outRect raises event 0, which closes the screen.
    /// </summary>
    public override void Action()
    {
        if (this.gameObject == null)
            return;

        if (!isFocus)
            return;

        if (Control.inputManager.GetMouseButtonDown(0))
        {
            clickPos = Control.inputManager.MousePosition;
            if (RectTransformUtility.RectangleContainsScreenPoint(outRect, clickPos))
            {
                this.GUIEvent(0);
            }
        }
    }

    //选中属性子项
    private UIReformAttrItem selectedAttrItem;
    /// <summary>
    /// Keeps at most one row highlighted by clearing the previous one first; a null item just
    /// clears the highlight.
    /// </summary>
    private void SelectedItem(UIReformAttrItem item)
    {
        Control.audioManager.PlaySound("ui/yx_anniu");
        if (selectedAttrItem != null)
            selectedAttrItem.SetSelected(false);

        selectedAttrItem = item;
        if (selectedAttrItem != null)
            selectedAttrItem.SetSelected(true);

    }

    //移除属性布局
    private void RemoveAttrGroup()
    {
        // Clears the selection before freeing rows so selectedAttrItem never points at a freed
        // row; the list and the layout group are then emptied so the next rebuild starts from zero
        // rows.
        if (this.selectedAttrItem != null)
        {
            this.selectedAttrItem.SetSelected(false);
            this.selectedAttrItem = null;
        }
        //首先移除子节点
        if (this.itemList.Count > 0)
        {
            for (int i = 0; i < this.itemList.Count; i++)
            {
                this.itemList[i].Free();
            }
        }
        this.itemList.Clear();
        //清除attr组
        this.attrLayoutGroup.ClearAllItem();
    }


    //修改物品属性
    private void ModifyGameItemAttr( UIPackagePropItem item, Props prop )
    {
        //修改物品通用属性
        UIPackagePropItem.ModifyGameItemAttr(this.iUiId, item, prop, delegate ()
        {
            //显示装备信息
            this.propsInfoItem.ModifyProps(prop);
        }
        );
        //选中物品
        item.SetSelected(true, false);

        //修改装备属性
        RemoveAttrGroup();
        //显示信息
        this.propsInfoItem.ModifyProps(prop);

        // The prop's stored index decides the mode. -1 gives clickable rows for every assist
        // attribute; any other value gives read-only rows with that one row highlighted. A prop
        // whose assistAttr is null or empty gets no rows.
        this.iSelectedIndex = prop.iRemouldAssistAttrIndex;
        if (prop.assistAttr != null && prop.assistAttr.Length > 0)
        {
            if (this.iSelectedIndex == -1)
            {
                //显示全部可以洗炼的辅助属性
                for (int i = 0; i < prop.assistAttr.Length; i++)
                {
                    GameObject attrItem = this.attrLayoutGroup.AddItem();
                    // uiItem is declared inside the loop, so each click handler below captures its
                    // own row and Index rather than the last one.
                    UIReformAttrItem uiItem = new UIReformAttrItem(attrItem.transform);
                    uiItem.Index = i;
                    uiItem.InitAttr(prop.assistAttr[i].ToString("{0}+{1}"));
                    //更新最新的索引
                    if (prop.iRemouldAssistAttrIndex == -1)
                    {
                        uiItem.AddOnClickListener(delegate ()
                        {
                            // Choosing a row sets the index the reform button passes to
                            // RemouldEquipment, and the recheck then shows the cost.
                            this.iSelectedIndex = uiItem.Index;
                            this.SelectedItem(uiItem);
                            //看是否满足
                            this.CheckReformConditon();
                        });
                    }
                    this.itemList.Add(uiItem);
                }
            }
            else
            {
                //否则只显示已经洗炼的属性
                for (int i = 0; i < prop.assistAttr.Length; i++)
                {
                    // These rows get no click listener, so the chosen attribute cannot be changed
                    // from here.
                    GameObject attrItem = this.attrLayoutGroup.AddItem();
                    UIReformAttrItem uiItem = new UIReformAttrItem(attrItem.transform);
                    uiItem.Index = i;
                    uiItem.InitAttr(prop.assistAttr[i].ToString("{0}+{1}"));

                    // 标记被洗炼的辅助属性
                    if (prop.iRemouldAssistAttrIndex == i)
                    {
                        uiItem.SetSelected(true);
                    }

                    this.itemList.Add(uiItem);
                }
            }
        }
    }

    /// <summary>
    /// Returns whether a drag starts; pos tells which area was pressed.
    /// </summary>
    private bool OnBeginDrag(ref GameObject m_DraggingIcon, int index,int pos, Transform clickTrans)
    {
        iCurrDragDir = -1;
        // For the package panel, packageItem decides whether the drag starts and fills
        // iCurrDragDir and dragProps by ref.
        if (pos == DragDropController.DRAG_AREA)
        {
            // 从背包内拖出
            return packageItem.OnBeginDrag(ref m_DraggingIcon, index, ref this.iCurrDragDir, ref this.dragProps);
        }
        else
        {
            // 从洗炼区域拖出
            if (mainProp == null)
                return false;

            iCurrDragDir = 0;

            // The icon is parented to Canvas as the last sibling so it draws above the screen, and
            // raycastTarget is turned off so the icon does not catch the raycasts used to find the
            // drop target.
            m_DraggingIcon = new GameObject("icon");
            m_DraggingIcon.transform.SetParent(Canvas.transform, false);
            m_DraggingIcon.transform.SetAsLastSibling();
            RawImage icon = m_DraggingIcon.AddComponent<RawImage>();
            // set "m_DraggingIcon" to sprite
            icon.raycastTarget = false;
            icon.texture = this.dragProps.icon;
            icon.SetNativeSize();

            return true;

        }

    }

    /// <summary>
    /// Prop picked up from the package, filled in by packageItem.OnBeginDrag; OnDrop moves it into
    /// the slot.
    /// </summary>
    private Props dragProps = null;
    private void OnDrop(int index, int pos)
    {
        // No drag was started by OnBeginDrag.
        if (iCurrDragDir < 0)
            return;

        //根据拖动方向处理相应逻辑
        if (iCurrDragDir==1)
        {
            // A package drag only counts when it is dropped on the reform drop area. This early
            // return and the later one skip both the sound and the final check.
            if (pos != DragDropController.DROP_AREA)
            {
                Debuger.Log("背包间拖无效");
                return;
            }

            if (this.dragProps.iBigType != EPropType.Equipment)
            {
                Debuger.Log("需求装备");
            }
            else
            {
                // A prop that is not equipped exists only in mainProp after leaving the package,
                // so it is handed back before being replaced; an equipped prop stays where it is.
                bool needAdd = this.mainProp != null && !this.mainProp.hadEquipment;
                //先把之前的装备放到背包
                if (needAdd)
                {
                    PropsManager.HandleGetProps(this.mainProp, false);
                }

                this.mainProp = this.dragProps;

                if (this.mainProp.iRemouldAssistAttrIndex >= 0)
                    this.iSelectedIndex = this.mainProp.iRemouldAssistAttrIndex;
                else
                    this.iSelectedIndex = -1;

                this.ModifyGameItemAttr(this.mainItem, this.dragProps);

                // An unequipped prop is removed from the package while it sits in the slot; an
                // equipped one stays in the package and becomes UIPackageItem.focusEquipment.
                if (!this.mainProp.hadEquipment)
                {
                    UIPackageItem.focusEquipment = null;
                    PropsManager.DelProp(this.dragProps);
                }
                else
                {
                    UIPackageItem.focusEquipment = this.mainProp;
                }

                //开始重新初始化列表
                packageItem.ModifyPropsList();
            }
        }
        else
        {
            //拖动到背包提升装备
            if (pos == DragDropController.DROP_AREA)
            {
                Debuger.Log("洗练区域无效");
                return;
            }

            // Dragging out of the slot clears it. An unequipped prop goes back to the package; for
            // an equipped one, only the focus is cleared and the list redrawn.
            mainItem.Nonuse();

            bool needAdd = !this.mainProp.hadEquipment ;
            //先把之前的装备放到背包
            if (needAdd)
            {
                PropsManager.HandleGetProps(this.mainProp, false);
            }
            else
            {
                UIPackageItem.focusEquipment = null;
                packageItem.ModifyPropsList();
            }

            this.mainProp = null;

      
            RemoveAttrGroup();

        }

        // Runs after every accepted drop so the prompt or cost matches what is now in the slot.
        this.CheckReformConditon();
        Control.audioManager.PlaySound("ui/yx_tuozhuai");
    }

    /// <summary>
    /// Event 0 closes the screen and 103 opens the store; any other value only plays the click
    /// sound.
    /// </summary>
    public override void GUIEvent(int eventType)
    {
        Control.audioManager.PlaySound("ui/yx_anniu");
        switch (eventType)
        {
            //关闭UI
            case 0:
                Control.guiManager.CloseGUI(this.iUiId);
                break;
            //打开商店
            case 103:
                Control.guiManager.OpenGUI(new StoreGUI(null));
                break;
        }
    }

    public override void Open()
    {
        base.Open();
        Control.audioManager.PlaySound("ui/yx_jiemian");
    }

    /// <summary>
    /// Hands back a prop still held only in the slot, clears the package focus and releases the
    /// equipment icons, then recalculates the current player's attributes.
    /// </summary>
    public override void Close()
    {
        propsInfoItem.Free();
        packageItem.Free();
        HandleTempProp();
        UIPackageItem.focusEquipment = null;
        //释放图标
        PlayerManager.FreeEquipmentIcon();

        //计算属性
        Control.playerManager.CalcPlayersAttr(ref PlayerManager.currPlayer, false);

        Control.audioManager.PlaySound("ui/yx_jiemian");
    }

    /// <summary>
    /// Only an unequipped prop in the slot is given back to the package. An equipped prop or an
    /// empty slot leaves the screen unchanged.
    /// </summary>
    public void HandleTempProp()
    {
        if (this.mainProp != null && !this.mainProp.hadEquipment)
        {
            PropsManager.HandleGetProps(this.mainProp, false);
            this.mainProp = null;
            mainItem.Nonuse();
            RemoveAttrGroup();
            CheckReformConditon();
        }
    }
}
