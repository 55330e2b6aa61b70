/*
 * Runs the equipment shop screen. It shows a sorted list of wares in a scrolling strip, and the
 * player buys a ware by dragging it out of the strip. The list can be refreshed on a timer: a
 * refresh is free once a countdown ends and costs diamonds before that. The ware list and the
 * countdown are static, so they persist across every open and close of the screen; SaveData writes
 * both to PlayerPrefs and LoadRecord reads them back, taking off the time spent outside the game.
 * Init builds the rows through the scroller callbacks AddItem, UnuseItem and DelItem, OnBeginDrag
 * and OnDrop carry out purchases, and Action ticks the countdown each frame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class EquipStoreGUI : IGUI
{
    /// <summary>
    /// Countdown length in seconds, set after each refresh; Action subtracts Time.deltaTime from it
    /// every frame.
    /// </summary>
    public static float REFRESH_TIME = 1000f;
    /// <summary>
    /// Diamond cost shown on the label and passed to the confirmation dialog when the player
    /// refreshes before the countdown ends.
    /// </summary>
    public static int REFRESH_DIAMOND = 10;

    //随机时间
    private static int RandomValue = UnityEngine.Random.Range(500, 60000);

    //刷新时间
    private static float fSurplusRefreshTime = RandomValue;
    /// <summary>
    /// The backing field holds the countdown plus a random offset drawn once per run; the setter
    /// adds the offset and the getter removes it, so callers see the plain countdown. A value of -1
    /// means a free refresh is available: Action stops ticking at -1, and SaveData, LoadRecord and
    /// Open turn any value at or below zero into it.
    /// </summary>
    public static float SurplusRefreshTime
    {
        set { fSurplusRefreshTime = value + RandomValue; }
        get { return fSurplusRefreshTime - RandomValue; }
    }

    //背包
    private UIPackageItem packageItem;
    //提示
    private UIPropsInfoItem propsInfoItem;

    //拖动
    private DragDropController dragDropController;

    private RectTransform outRect;
    private Vector2 clickPos;
    private UIMultiScroller multiScroller;
    private Transform steryMoudle;
    /// <summary>
    /// Shared by all instances and kept between openings; it is null until LoadRecord restores it
    /// or Init generates it for the current chapter.
    /// </summary>
    private static List<Wares> wareList;
    /// <summary>
    /// Live row views, each tagged with the wareList index it shows; UnuseItem and DelItem keep
    /// these tags in step with wareList.
    /// </summary>
    private List<UINpcStorePropItem> wareItemList;
    private long chapterRefid;

    //刷新的事件ID
    private const int EVENT_REFRESH = 13201;

    //向左向右标志
    Image img_right_flag;
    Image img_left_flag;

    //刷新的文本
    Text txt_refresh_value;
    /// <summary>
    /// Time.time at the last LoadRecord or Close; Open subtracts the time since then from the
    /// countdown.
    /// </summary>
    private static float fLastRecordTime;
    Text txt_refresh_time;
    Button btn_refresh;

    public override void Init()
    {
        iUiId = GUIDef.GUI_EquipmentStoreGUI;
        isFullScreen = true;

        steryMoudle = trans.FindChild("SteryMoudle");
        multiScroller = GameTools.GetComponent<UIMultiScroller>(steryMoudle, "StorePropList");
        // The scroller calls back through these to build a row view for a ware index, drop a view
        // it no longer uses, and remove a sold-out ware.
        multiScroller.onAddItem = new UIMultiScroller.OnAddItem(AddItem);
        multiScroller.onUnUseItem = new UIMultiScroller.OnUnUseItem(UnuseItem);
        multiScroller.onDelItem = new UIMultiScroller.OnDelItem(DelItem);

        propsInfoItem = new UIPropsInfoItem(this, trans.FindChild("PropsInfoItem"));
        packageItem = new UIPackageItem(this, trans.FindChild("PackageItem"), propsInfoItem, true);
        packageItem.InitAttr(false, true);
        packageItem.onSelectedItem = new UIPackageItem.OnSelectedItem(OnPackageItemSelected);
        dragDropController = trans.GetComponent<DragDropController>();
        dragDropController.onBeginDrag = new DragDropController.OnBeginDragDelegate(OnBeginDrag);
        dragDropController.onDrop = new DragDropController.OnDropDelegate(OnDrop);
        // Gives the scroller the same drag controller, so drags started on a row reach OnBeginDrag
        // and OnDrop.
        multiScroller.dragDropController = dragDropController;

        outRect = GameTools.GetComponent<RectTransform>(trans, "outRect");
        img_left_flag = GameTools.GetComponent<Image>(steryMoudle, "Img_zuojiantou");
        img_right_flag = GameTools.GetComponent<Image>(steryMoudle, "Img_youjiantou");
        txt_refresh_value = GameTools.GetComponent<Text>(steryMoudle, "Txt_shuaxinjiage");
        txt_refresh_time = GameTools.GetComponent<Text>(steryMoudle, "Txt_shuaxindaojishi");
        btn_refresh = GameTools.GetComponent<Button>(steryMoudle, "Btn_shuaxin");

        //刷新
        btn_refresh.onClick.AddListener(delegate ()
        {
            GUIEvent(EVENT_REFRESH);
        });

        //相机近距离
        Control.mySceneManager.mainCameraScript.FixedUIView(1f, 0.8f, 6f);

        //创建物题
        if (wareList == null)
        {
            // A list is generated only when none exists yet, so reopening the screen keeps the
            // same wares and remaining counts until a refresh.
            wareList = NpcWaresManager.GeneralWaresList(ChapterManager.FastChapter.iRefId, true);
        }

        //排序
        wareList.Sort(Sort);
        // Icons are loaded before any row is added because AddItem reads prop.icon.
        LoadIcon();

        //显示物品列表
        wareItemList = new List<UINpcStorePropItem>();
        if (wareList != null)
        {
            for (int i = 0; i < wareList.Count; ++i)
            {
                // Registers one entry per ware index; AddItem, the scroller's onAddItem callback,
                // builds the view for each index.
                multiScroller.AddItem(i);
            }
        }
        // Lays out the strip from its start position, then lets the drag controller recompute its
        // area for the new rows.
        multiScroller.OnValueChange(Vector2.zero);
        dragDropController.ModifyArea();

        CheckLeftRightFlag();
    }

    /// <summary>
    /// Orders wares by consume type first and, within the same type, by the props' own CompareTo; a
    /// type-0 ware therefore comes before every type-1 ware, whatever its prop.
    /// </summary>
    private int Sort(Wares obj1, Wares obj2)
    {
        if (obj1.comsumeType == obj2.comsumeType)
        {
            return obj1.prop.CompareTo(obj2.prop);
        }
        return ((int)obj1.comsumeType).CompareTo((int)obj2.comsumeType);
    }

    /// <summary>
    /// 存储装备
    /// </summary>
    public static void SaveData()
    {
        // A finished countdown is saved as the -1 sentinel.
        if (SurplusRefreshTime <= 0f)
        {
            SurplusRefreshTime = -1f;
        }

        PlayerPrefs.SetFloat(RecordId.SURPLUS_REFRESH_EQUIP, SurplusRefreshTime);


        if (wareList == null) return;

        // Each ware is written as "templateId,consumeType,remainingCount,price", and wares are
        // joined with '|'; two wares give "a,b,c,d|e,f,g,h". LoadRecord splits the string the same
        // way.
        string strRecord = string.Empty;
        for (int i = 0; i < wareList.Count; ++i)
        {
            if (strRecord != string.Empty) strRecord += "|";

            strRecord += string.Format(
                    "{0},{1},{2},{3}",
                    wareList[i].iTempleteId,        //模板ID
                    (int)wareList[i].comsumeType,   //消耗类型id
                    wareList[i].SurplusCount,       //剩余数量
                    wareList[i].Price               //商品价格
                );
        }
        PlayerPrefs.SetString(RecordId.EQUIPSTORE_WARES, strRecord);
    }

    /// <summary>
    /// 读取装备
    /// </summary>
    public static void LoadRecord()
    {
        // Sets the in-game clock reference that Open uses to subtract time that passes before the
        // screen opens.
        fLastRecordTime = Time.time;

        if (PlayerPrefs.HasKey(RecordId.SURPLUS_REFRESH_EQUIP))
        {
            SurplusRefreshTime = PlayerPrefs.GetFloat(RecordId.SURPLUS_REFRESH_EQUIP);
            // Only a running countdown is reduced by the real seconds between Control.lastExitTime
            // and now. A saved 600 with 250 seconds away leaves 350, and a result at or below zero
            // becomes the -1 sentinel.
            if (SurplusRefreshTime > 0)
            {
                long lGapSecond = (long)(DateTime.Now - Control.lastExitTime).TotalSeconds;
                SurplusRefreshTime -= lGapSecond;

                if (SurplusRefreshTime <= 0)
                {
                    SurplusRefreshTime = -1f;
                }
            }
        }

        string strRecord = PlayerPrefs.GetString(RecordId.EQUIPSTORE_WARES);
        // With no saved wares, wareList keeps its current value, and Init generates a fresh list
        // if it is still null.
        if (strRecord == null || strRecord == string.Empty)
        {
            return;
        }

        string[] strRecords = strRecord.Split('|');
        if (strRecords == null || strRecords.Length < 1) return;

        string[] attr = null;
        wareList = new List<Wares>();
        // Each record needs four comma-separated integers; a record with fewer fields or a
        // non-integer field throws. The Wares constructor receives id and type, then field 3
        // (price) before field 2 (remaining count).
        for (int i = 0; i < strRecords.Length; ++i)
        {
            attr = strRecords[i].Split(',');

            wareList.Add(new Wares(
                int.Parse(attr[0]),
                (EComsumeType)(int.Parse(attr[1])),
                int.Parse(attr[3]),
                int.Parse(attr[2])
            ));
        }
    }

    public override void Open()
    {
        base.Open();

        // Takes off the in-game seconds since LoadRecord or the last Close, then shows either the
        // free label or the remaining time with the diamond price.
        if (SurplusRefreshTime > 0)
        {
            SurplusRefreshTime -= Time.time - fLastRecordTime;
            if (SurplusRefreshTime <= 0)
            {
                SurplusRefreshTime = -1f;
            }
        }

        if (SurplusRefreshTime <= 0f)
        {
            SurplusRefreshTime = -1f;
            txt_refresh_time.text = string.Empty;
            txt_refresh_value.text = S._("免费");
        }
        else
        {
            txt_refresh_time.text = Utils.GetTimeFormat(SurplusRefreshTime, 2);
            txt_refresh_value.text = REFRESH_DIAMOND.ToString();
        }
    }

    #region 列表项创建及释放
    /// <summary>
    /// Drops the view for an index the scroller no longer uses; only the first matching view is
    /// removed.
    /// </summary>
    private void UnuseItem(int index)
    {
        for (int i = 0; i < wareItemList.Count; ++i)
        {
            if (wareItemList[i].Index == index)
            {
                wareItemList.RemoveAt(i); break;
            }
        }
    }

    /// <summary>
    /// Removes the sold ware and renumbers the later views so their Index still matches wareList.
    /// Deleting index 2 while views 1 to 4 exist frees view 2 and turns views 3 and 4 into 2 and 3.
    /// A view for the deleted index must exist, or iFind stays -1 and the indexer throws.
    /// </summary>
    private void DelItem(UIMultiScrollItem item)
    {
        wareList.RemoveAt(item.Index);

        //找到列表项
        int iFind = -1;
        for (int i = 0; i < wareItemList.Count; ++i)
        {
            if (wareItemList[i].Index == item.Index)
            {
                iFind = i;
            }
            else if (wareItemList[i].Index > item.Index)
            {
                wareItemList[i].Index--;
            }
        }

        wareItemList[iFind].Free();
        wareItemList.RemoveAt(iFind);
    }

    /// <summary>
    /// Builds the row view for a scroller slot from wareList[item.Index]. The click handler reads
    /// wareList when the click happens and clears the bag selection, so only one side stays
    /// selected.
    /// </summary>
    private void AddItem(UIMultiScrollItem item)
    {
        UINpcStorePropItem propsItem = new UINpcStorePropItem(this, item.trans);
        propsItem.Active();

        propsItem.Index = item.Index;
        propsItem.wares = wareList[item.Index];
        propsItem.SetQualityIcon(CommonTexture.QualityIcon[(int)wareList[item.Index].prop.Quality]);
        propsItem.SetIcon(wareList[item.Index].prop.icon);
        propsItem.SetNumber(wareList[item.Index].MaxCount.ToString());
        propsItem.SetSellFlag((int)wareList[item.Index].comsumeType);
        propsItem.SetPrice(wareList[item.Index].Price);
        propsItem.AddOnClickListen(delegate ()
        {
            SelectedItem(propsItem, wareList[item.Index]);

            //背包列表该表面板
            packageItem.UnSelectedItem();
        });

        wareItemList.Add(propsItem);
    }
    #endregion

    #region 获取包裹中的选中物品id
    /// <summary>
    /// Selecting something in the bag clears the store selection.
    /// </summary>
    private void OnPackageItemSelected(Props props)
    {
        SelectedItem(null, null);
    }
    #endregion

    #region 被选中
    UINpcStorePropItem selectedItem;
    /// <summary>
    /// Deselects the previous row. For a non-null row it then shows the ware's prop, currency icon
    /// and price in the info panel; click only decides whether the click sound plays. Passing null
    /// just clears the selection.
    /// </summary>
    private void SelectedItem(UINpcStorePropItem item, Wares wares, bool click = true)
    {
        if (selectedItem != null)
        {
            selectedItem.SetSelected(false, false);
        }
        selectedItem = item;
        if (item != null)
        {
            propsInfoItem.ModifyProps(wares.prop, CommonTexture.EconomicIcon[(int)wares.comsumeType], wares.Price);
            selectedItem.SetSelected(true, false);

            if (click)
            {
                Control.audioManager.PlaySound("ui/yx_anniu", 0f, 0f);
            }
        }
    }

    #endregion

    #region 加载释放图标
    /// <summary>
    /// Loads a 60x60 icon for each ware. FreeIcon releases icons by the same names, so both must
    /// run on the same list.
    /// </summary>
    private void LoadIcon()
    {
        if (wareList != null)
        {
            for (int i = 0; i < wareList.Count; ++i)
            {
                wareList[i].prop.icon = Resource.GetIcon(wareList[i].prop.strIcon, 60, 60, false, false);
            }
        }
    }

    private void FreeIcon()
    {
        if (wareList != null)
        {
            for (int i = 0; i < wareList.Count; ++i)
            {
                Resource.FreeIcon(wareList[i].prop.strIcon);
            }
        }
    }
    #endregion

    /// <summary>
    /// Releases the icons and the bag view but keeps wareList and the countdown. Time.time is
    /// recorded so Open can subtract the time the screen was closed.
    /// </summary>
    public override void Close()
    {
        FreeIcon();
        packageItem.Free();
        fLastRecordTime = Time.time;
    }

    #region 拖动物品
    Wares dragProps;
    int iDragIndex;
    /// <summary>
    /// -1 means no store drag is in progress; 0 marks a drag that started in the store strip.
    /// </summary>
    int iCurrDragDir = -1;

    //拖动物品开始
    bool OnBeginDrag(ref GameObject m_DraggingIcon, int index, int pos, Transform clickTrans)
    {
        // Reset so that a drop after a rejected or non-store drag does nothing.
        iCurrDragDir = -1;

        // Returns false when the reported index has no row view.
        if (wareItemList.Count <= index) return false;

        // For a press in the store strip, the ware index comes from the second '_'-separated part
        // of the clicked object's name, not from the index argument; a name "x_3" gives 3.
        if (pos == DragDropController.DRAG_AREA)
        {
            string[] strName = clickTrans.name.Split('_');
            index = int.Parse(strName[1]);
            iDragIndex = index;

            iCurrDragDir = 0;
            // Builds a floating copy of the ware icon on top of the canvas. raycastTarget is off
            // so the icon does not catch the pointer raycasts that find the drop target.
            m_DraggingIcon = new GameObject("icon");
            m_DraggingIcon.transform.SetParent(Canvas.transform, false);
            m_DraggingIcon.transform.SetAsLastSibling();
            RawImage image = m_DraggingIcon.AddComponent<RawImage>();
            image.raycastTarget = false;
            image.texture = wareList[index].prop.icon;
            image.SetNativeSize();

            dragProps = wareList[index];
        }

        // Drags that start outside the strip still return true but leave iCurrDragDir at -1, so
        // OnDrop ignores them.
        return true;
    }

    void OnDrop(int index, int pos)
    {
        if (iCurrDragDir < 0) return;

        if (iCurrDragDir == 0)
        {
            //检测是否拖进同类区域
            if (pos == DragDropController.DRAG_AREA) return;

            //无空间
            if (PropsManager.IsFull)
            {
                // A full bag aborts the purchase and clears the dragged ware.
                Control.guiManager.OpenGUI(new TipsInfoGUI(2f, S._("背包已满!")));
                dragProps = null;
                return;
            }

            //消耗判断
            if (!PropsManager.CheckHadEnoughProps((int)dragProps.comsumeType, dragProps.Price, true, null)) return;

            //购买, 卖完则删除商店物品
            if (dragProps.HandleBuy(1))
            {
                Debuger.LogError("DEL " + iDragIndex);
                // HandleBuy(1) returning true means the ware is sold out. The scroller then
                // removes the row, DelItem being its registered removal callback, and the drag
                // area is recomputed.
                multiScroller.DelItem(iDragIndex);

                if (dragDropController != null)
                {
                    dragDropController.ModifyArea();
                }
            }
            else
            {
                //更新商店物品数量
                for (int i = 0; i < wareItemList.Count; ++i)
                {
                    // Otherwise, the row for the dragged index shows the ware's updated MaxCount.
                    if (wareItemList[i].Index == iDragIndex)
                    {
                        wareItemList[i].SetNumber(dragProps.MaxCount.ToString());
                        break;
                    }
                }
            }

            // The arrows are rechecked because a removal can bring the list down to the visible
            // count.
            CheckLeftRightFlag();
        }
    }
    #endregion

    public override void GUIEvent(int eventType)
    {
        Control.audioManager.PlaySound("ui/yx_anniu", 0f, 0f);
        switch (eventType)
        {
            //关闭
            case Constant.GUIEVENT_CLOSE:
                Control.guiManager.CloseGUI(iUiId);
                break;

            case 103:
                Control.guiManager.OpenGUI(new StoreGUI(null));
                break;

            //刷新
            case EVENT_REFRESH:
                // A finished countdown refreshes at once. Otherwise a confirmation dialog for
                // REFRESH_DIAMOND diamonds opens, with an extra free-refresh button when a video
                // ad is available.
                if (EquipStoreGUI.SurplusRefreshTime <= 0)
                {
                    RefreshEquipments();
                }
                else
                {
                    bool bVideoAd = GpDeviceInterface.existVideoAd;
                    RefreshEquipmentQuestion question = new RefreshEquipmentQuestion(this, 1, EquipStoreGUI.REFRESH_DIAMOND, bVideoAd);
                    QuestionGUI questionGUI = null;
                    if (!bVideoAd)
                    {
                        questionGUI = new QuestionGUI(S._("确定现在刷新商品列表?本次刷新花费"),
                            question, 1, EquipStoreGUI.REFRESH_DIAMOND);
                    }
                    else
                    {
                        questionGUI = new QuestionGUI(S._("确定现在刷新商品列表?本次刷新花费"),
                            question, false, null, S._("免费刷新"), 1, EquipStoreGUI.REFRESH_DIAMOND);
                    }
                    Control.guiManager.OpenGUI(questionGUI);
                }
                break;
        }
    }

    /// <summary>
    /// 刷新装备
    /// </summary>
    public void RefreshEquipments()
    {
        // Icons are freed while wareList still holds the old wares, because FreeIcon walks the
        // current list.
        FreeIcon();

        if (wareItemList != null)
        {
            for (int i = 0; i < wareItemList.Count; ++i)
            {
                wareItemList[i].Free();
            }
            wareItemList.Clear();
        }
        else
        {
            wareItemList = new List<UINpcStorePropItem>();
        }
        multiScroller.Clear();

        // Builds a new list for the current chapter; the countdown below restarts at REFRESH_TIME,
        // so the next refresh costs diamonds until it ends.
        wareList = NpcWaresManager.GeneralWaresList(ChapterManager.FastChapter.iRefId, true);


        //排序
        wareList.Sort(Sort);

        EquipStoreGUI.SurplusRefreshTime = EquipStoreGUI.REFRESH_TIME;
        txt_refresh_time.text = Utils.GetTimeFormat(EquipStoreGUI.SurplusRefreshTime, 2);
        txt_refresh_value.text = EquipStoreGUI.REFRESH_DIAMOND.ToString();

        LoadIcon();

        if (wareList != null)
        {
            for (int i = 0; i < wareList.Count; ++i)
            {
                multiScroller.AddItem(i);
            }
        }
        multiScroller.OnValueChange(Vector2.zero);
        dragDropController.ModifyArea();

        CheckLeftRightFlag();
    }

    //检测左右箭头
    void CheckLeftRightFlag()
    {
        // The arrows appear only when there are more wares than the scroller shows at once, for
        // example 7 wares with 5 visible.
        if (wareList.Count <= multiScroller.visibleCount)
        {
            img_left_flag.enabled = false;
            img_right_flag.enabled = false;
        }
        else
        {
            img_left_flag.enabled = true;
            img_right_flag.enabled = true;
        }
    }

    public override void Action()
    {
        //关闭时不显示了
        if (gameObject == null) return;

        //刷新时间
        if (EquipStoreGUI.SurplusRefreshTime != -1)
        {
            // Ticks once per frame by the frame time. On crossing zero it sets the -1 sentinel,
            // which stops further ticking, and shows the free label.
            EquipStoreGUI.SurplusRefreshTime -= Time.deltaTime;
            txt_refresh_time.text = Utils.GetTimeFormat(EquipStoreGUI.SurplusRefreshTime, 2);
            txt_refresh_value.text = EquipStoreGUI.REFRESH_DIAMOND.ToString();
            if (EquipStoreGUI.SurplusRefreshTime <= 0)
            {
                EquipStoreGUI.SurplusRefreshTime = -1;
                txt_refresh_time.text = Utils.GetTimeFormat(0, 2);
                txt_refresh_value.text = S._("免费");
            }
        }

        if (isFocus)
        {
            if (Control.inputManager.GetMouseButtonDown(0))
            {
                clickPos = Control.inputManager.MousePosition;
                // A press inside outRect closes the screen and sets
                // MySceneManager.isTouchGUIButton for that touch.
                if (RectTransformUtility.RectangleContainsScreenPoint(outRect, clickPos))
                {
                    MySceneManager.isTouchGUIButton = true;
                    GUIEvent(Constant.GUIEVENT_CLOSE);
                }
            }
        }
    }
}

/// <summary>
/// A redeem-code dialog. The confirm button passes the entered code to Control.netManager.A_E, then
/// swaps to a wait image whose countdown restores the button after WAIT_TIME seconds.
/// </summary>
public class ExchangeGUI : IGUI
{
    //超时时间
    const int WAIT_TIME = 5;

    //按钮事件
    public const int EVENT_EXCHANGE = 12901;

    Button btn_queren; //确认按钮

    RectTransform outRect;

    private Vector2 clickPos;

    //请求兑换码的时间
    float fStartTime = 0;
    /// <summary>
    /// fStartTime is -1 while idle and the request time while waiting; fSurplusWait holds the
    /// seconds left.
    /// </summary>
    float fSurplusWait = 0;

    Image img_wait;
    Text txt_exchange;

    string strCode = string.Empty;
    InputField inputField;

    public override void Init()
    {
        iUiId = GUIDef.GUI_ExchangeGUI;

        outRect = GameTools.GetComponent<RectTransform>(trans, "img_dadikuang");
        btn_queren = GameTools.GetComponent<Button>(trans, "Btn_duihuan");
        img_wait = GameTools.GetComponent<Image>(trans, "Img_wait");
        txt_exchange = GameTools.GetComponent<Text>(trans, "Txt_exchange");
        inputField = GameTools.GetComponent<InputField>(trans, "InputField_shurukuang");
        inputField.placeholder.GetComponent<Text>().text = S._("请输入兑换码");
        ResetExchange();

        btn_queren.onClick.AddListener(delegate ()
        {
            GUIEvent(EVENT_EXCHANGE);
        });
    }
    /// <summary>
    /// 重置按钮状态
    /// </summary>
    public void ResetExchange()
    {
        fStartTime = -1;
        btn_queren.gameObject.SetActive(true);
        img_wait.gameObject.SetActive(false);
        txt_exchange.text = S._("兑  换");
    }

    public override void GUIEvent(int eventType)
    {
        Control.audioManager.PlaySound("ui/yx_anniu", 0f, 0f);
        switch (eventType)
        {
            //关闭
            case Constant.GUIEVENT_CLOSE:
                Control.guiManager.CloseGUI(iUiId);
                break;

            case EVENT_EXCHANGE:
                // An empty code shows a tip and sends nothing.
                if (inputField.text == null || inputField.text == string.Empty)
                {
                    Control.guiManager.OpenGUI(new TipsInfoGUI(2f, S._("请输入兑换码!!")));
                    return;
                }

                //请求兑换
                Control.netManager.A_E(inputField.text);

                //显示等待计时器
                btn_queren.gameObject.SetActive(false);
                img_wait.gameObject.SetActive(true);
                fStartTime = Time.time;
                //等待协议的返回
                break;
        }
    }

    public override void Action()
    {
        //关闭时不显示了
        if (gameObject == null) return;

        if (isFocus)
        {
            if (Control.inputManager.GetMouseButtonDown(0))
            {
                clickPos = Control.inputManager.MousePosition;
                // Here a press outside img_dadikuang closes the dialog.
                if (!RectTransformUtility.RectangleContainsScreenPoint(outRect, clickPos))
                {
                    GUIEvent(Constant.GUIEVENT_CLOSE);
                }
            }
        }

        if (fStartTime != -1)
        {
            // The seconds left are shown truncated: 1.3 s after the request, 3.7 s remain and "3"
            // is shown. At zero or below, ResetExchange brings the button back.
            fSurplusWait = WAIT_TIME - (Time.time - fStartTime);
            txt_exchange.text = ((int)fSurplusWait).ToString();
            if (fSurplusWait <= 0)
            {
                ResetExchange();
            }
        }
    }
}
