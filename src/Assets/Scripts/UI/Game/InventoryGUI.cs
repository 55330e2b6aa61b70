/*
 * Shows the storage inventory as pages of item slots, lets the player drag items between it and
 * the bag, and opens extra pages for a cost. Static fields hold the stored items and the capacity
 * counts, so they outlive the window; InitConfig and InitUnlockPackageConsume parse config
 * strings, and SaveData and LoadRecord persist through PlayerPrefs. Init builds the slot and
 * page-tab wrappers, and selecting a tab fills the slots from the static list. Each drop moves one
 * item and then redraws the current page. HanleUnlockPackage grows capacity and, once Init has
 * run, calls back to refresh the tab lock states.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class InventoryGUI : IGUI
{
    //刷新分页内容
    const int EVENT_REFRESH = 13201;
    int iCurrIndex = 0;//当前显示的是第几页
    //------------------list-----------
    UIPackageItem packageItem;
    UIPropsInfoItem propsInfoItem;
    DragDropController dragDropController;
    //------------------end-----------
    /// <summary>
    /// 仓库中拥有的物品
    /// </summary>
    static List<Props> allInventoryProps = new List<Props>();
    public static int MAX_PROPS_COUNT = 84;//仓库最大容量
    public static int PROPS_COUNT_PER_PAGE = 21;//一页能装下的物品数量
    /// <summary>
    /// LoadRecord and HanleUnlockPackage keep CURR_BAG_COUNT equal to CURR_PAGE_COUNT *
    /// PROPS_COUNT_PER_PAGE, e.g. 2 pages of 21 give 42 slots.
    /// </summary>
    public static int CURR_BAG_COUNT = 21;//当前背包总格子数
    public static int CURR_PAGE_COUNT = 1;
    public static void SaveData()
    {
        // Only the page count and the item list are stored; the slot count is derived again from
        // the page count on load.
        PlayerPrefs.SetInt(RecordId.INVENTORY_STATE, CURR_PAGE_COUNT);
        PlayerPrefs.SetString(RecordId.INVENTORY_PROPS_STATE, PropsManager.PropsListToString(allInventoryProps));
    }
    public static void LoadRecord()
    {
        // GetInt returns 0 when no record exists, which gives 0 pages and a slot count of 0.
        CURR_PAGE_COUNT = PlayerPrefs.GetInt(RecordId.INVENTORY_STATE);
        CURR_BAG_COUNT = CURR_PAGE_COUNT * PROPS_COUNT_PER_PAGE;
        PropsManager.InitHadProps(ref allInventoryProps, PlayerPrefs.GetString(RecordId.INVENTORY_PROPS_STATE));
    }
	/// <summary>
	/// 初始化配置数据
	/// </summary>
	/// <param name="info"></param>
	public static void InitConfig(string info)
    {
        if (info == null || info == "-1")
            return;
        // The expected layout is "perPage|bagCount|max", e.g. "21|42|84" gives 21 per page, 42
        // slots, a maximum of 84 and 42 / 21 = 2 pages; the integer division drops a partial page,
        // so "21|50|84" also gives 2 pages.
        string[] config = info.Split('|');
        try
        {
            PROPS_COUNT_PER_PAGE = Int32.Parse(config[0]);
            CURR_BAG_COUNT = Int32.Parse(config[1]);
            MAX_PROPS_COUNT = Int32.Parse(config[2]);
            CURR_PAGE_COUNT = CURR_BAG_COUNT / PROPS_COUNT_PER_PAGE;
        }catch(UnityException) { }
    }
    /// <summary>
    /// 每页消耗的物品数(钻石\金币):num1,num2*num1e,num2#1|num1,num2*num1e,num2#1,num1e表示开启第几页,最后是否可以免费观看视频解锁
    /// </summary>
    /// <param name="consume"></param>
    public static void InitUnlockPackageConsume(string consume)
    {
        // The list is recreated before the null and "-1" checks, so those inputs leave an empty
        // list that GetUnlockPackageConsum can still loop over.
        unLockPackageConsume = new List<UnlockPackageConsume>();
        if (consume == null || consume == "-1")
            return;
        string[] allPages = consume.Split('|');
        if (allPages == null || allPages.Length < 1)
            return;
        string [] oneConsume=null;
        string [] config=null;
        for (int i = 0; i < allPages.Length; i++)
        {
            try
            {
                UnlockPackageConsume unConsume = new UnlockPackageConsume();
                // For an entry such as "2,1,100#1", page id 2, cost type 1 and value 100 are read,
                // and the video unlock flag is set true; without a "#" part the flag keeps its
                // default. An entry is added only after all three numbers have been parsed.
                oneConsume = allPages[i].Split('#');
                if (oneConsume.Length > 1)
                {
                    unConsume.playVideoToUnlock= oneConsume[1].Equals("1");
                }
                config = oneConsume[0].Split(',');
                unConsume.iId = Int32.Parse(config[0]);
                unConsume.Type = Int32.Parse(config[1]);
                unConsume.iValue = Int32.Parse(config[2]);
                unLockPackageConsume.Add(unConsume);
            }
            catch (UnityException) { }
        }
    }
    //所有开启仓库消耗
    static List<UnlockPackageConsume> unLockPackageConsume;
    static PropsManager.UnLockPackage unlockPackage;
    /// <summary>
    /// 处理仓库扩充
    /// </summary>
    public static void HanleUnlockPackage()
    {
        // unlockPackage stays null until Init assigns it, so unlocking before the window exists
        // only changes the counts.
        CURR_PAGE_COUNT++;
        CURR_BAG_COUNT+= PROPS_COUNT_PER_PAGE;
        if (unlockPackage!=null)
            unlockPackage();
    }
    /// <summary>
    /// Looks up the entry for the next page to open, CURR_PAGE_COUNT + 1; with 1 page open it looks
    /// for id 2. If no entry matches, the ref values keep whatever the caller set.
    /// </summary>
    static void GetUnlockPackageConsum(ref int type,ref int value,ref bool videoToUnlock)
    {
        for (int i = 0; i < unLockPackageConsume.Count; i++)
        {
            if(unLockPackageConsume[i].iId== CURR_PAGE_COUNT+1)
            {//手动开启一份才需要消耗
                type = unLockPackageConsume[i].Type;
                value = unLockPackageConsume[i].iValue;
                videoToUnlock = unLockPackageConsume[i].playVideoToUnlock;
                break;
            }
        }
    }
    /// <summary>
    /// 仓库是否已满
    /// </summary>
    public static bool IsFull
    {
        get
        {
            // Fullness is measured against the currently opened slots, not against
            // MAX_PROPS_COUNT.
            return allInventoryProps.Count >= CURR_BAG_COUNT;
        }
    }
    UIPackageOptionItem[] optionItems;
    Transform steryMoudle;
	UIPackagePropItem[] allGameItem;
    UILayoutGroup propsList;
    UIToggleGroup pageGroup;
    /// <summary>
    /// 当前页显示的物品
    /// </summary>
    List<Props> currShowProps = new List<Props>();
    UIPackagePropItem selectedItem;
    Props dragProps;//正在拖拽的道具
    int iDragIndex = -1;//拖拽物品起始位置
    /// <summary>
    /// -1 means no drag is in progress, 0 means the drag started in storage, and any other value is
    /// set by packageItem.OnBeginDrag for a drag from the bag.
    /// </summary>
    int iCurrDragDir = -1;
    RectTransform outRect;
    Vector2 clickPos;
    public override void Init()
    {
        iUiId = GUIDef.GUI_InventoryGUI;
        isFullScreen = true;
        // Order matters: the tab wrappers must exist before CheckPackageState, and allGameItem
        // must be filled before OnValueChange(0), because the page fill writes into those slots.
        steryMoudle = trans.FindChild("SteryMoudle");
        propsInfoItem = new UIPropsInfoItem(this, trans.FindChild("PropsInfoItem"));
        packageItem = new UIPackageItem(this, trans.FindChild("PackageItem"), propsInfoItem, true);
        packageItem.InitAttr(true,false);
        packageItem.onSelectedItem = OnPackageItemSelected;
        dragDropController = trans.GetComponent<DragDropController>();
        dragDropController.onBeginDrag = OnBeginDrag;
        dragDropController.onDrop = OnDrop;

        outRect = GameTools.GetComponent<RectTransform>(trans, "outRect");
        propsList = GameTools.GetComponent<UILayoutGroup>(steryMoudle, "Props_cangku");
        pageGroup = GameTools.GetComponent<UIToggleGroup>(steryMoudle, "ToggleGroup_cangku");
        pageGroup.onToggleGroupClick = OnToggleGroupValueChange;
        optionItems = new UIPackageOptionItem[pageGroup.transform.childCount];
		for(int i=0;i< optionItems.Length; i++)
        {
            optionItems[i] = new UIPackageOptionItem(this, pageGroup.transform.GetChild(i));
            // Each tab starts unlocked; CheckPackageState then locks the ones that are not yet
            // opened.
            optionItems[i].SetAttr(false);
            optionItems[i].Index = i;
        }
        CheckPackageState();//检查仓库开启状态

		allGameItem = new UIPackagePropItem[propsList.AllItem.Length];
		for (int i = 0; i < propsList.AllItem.Length; i++) {
			allGameItem[i] = new UIPackagePropItem(this, propsList.AllItem[i].transform);
            allGameItem[i].Nonuse();
        }
        unlockPackage = CheckPackageState;
        pageGroup.OnValueChange(0,true);//读单个的时候,初始化排序显示物品
        dragDropController.ModifyArea();
        Control.mySceneManager.mainCameraScript.FixedUIView(1f, 0.8f, 6f);
    }

    public override void Open()
    {
        base.Open();
    }

    //读取指定数据
    void OnToggleGroupValueChange(int index, bool ok, bool click)
    {
        if (!ok)
            return;
        if (isOpen && click)
            Control.audioManager.PlaySound("ui/yx_anniu");
        iCurrIndex = index;
        // All slots of the page are emptied first, so on a short page the slots after the last
        // item stay blank.
        for (int i = 0; i < PROPS_COUNT_PER_PAGE; i++)
        {
            allGameItem[i].Nonuse();
        }
        currShowProps.Clear();
        // Page index 1 with 21 per page starts at item 21; if storage holds 30 items, slots 0 to 8
        // show items 21 to 29 and the loop stops.
        int begin = iCurrIndex * PROPS_COUNT_PER_PAGE;
        for (int i = 0; i < PROPS_COUNT_PER_PAGE; i++)
        {
            if (begin >= allInventoryProps.Count)
                break;
            currShowProps.Add(allInventoryProps[begin]);
            // Icons are loaded lazily at 60x60 and cached on the Props; FreeIcon releases them
            // when the window closes.
            if (currShowProps[i].icon == null)
                currShowProps[i].icon = Resource.GetIcon(currShowProps[i].strIcon, 60, 60, false, false);
            ModifyGameItemAttr(allGameItem[i], currShowProps[i]);
            begin++;
        }
    }

    /// <summary>
    /// 修改物品Icon对应的信息,需要刷新界面时才调用
    /// </summary>
    /// <param name="item"></param>
    void ModifyGameItemAttr(UIPackagePropItem item, Props prop)
    {
        // The click callback selects this storage slot and clears the bag's selection, so only one
        // side shows a selection.
        UIPackagePropItem.ModifyGameItemAttr(iUiId, item, prop, () =>
        {
            SelectedItem(item, prop);
            packageItem.UnSelectedItem();//背包中取消选择状态
        },true,null);
    }

    /// <summary>
    /// 选中指定图标,仓库中被选中状态的图标找背包物品时使用
    /// </summary>
    /// <param name="item"></param>
    void SelectedItem(UIPackagePropItem item, Props props,bool click=true)
    {
        if (click)
            Control.audioManager.PlaySound("ui/yx_anniu");
        // Passing a null item only clears the previous highlight and leaves the info panel
        // unchanged.
        if (selectedItem != null)
            selectedItem.SetSelected(false);
        selectedItem = item;
        if (item != null)
        {
            propsInfoItem.ModifyProps(props);
            selectedItem.SetSelected(true);
        }
    }

    /// <summary>
    /// 检查仓库,初始化的仓库状态,之后需要由手动开启
    /// </summary>
    void CheckPackageState()
    {
        // The loop starts at 1, so tab 0 is never locked. Tabs whose index is at or beyond
        // CURR_PAGE_COUNT are shown locked, and only the first locked one gets the unlock click;
        // with 2 pages open, tabs 2 and 3 are locked and tab 2 is clickable.
        for (int i = 1; i < optionItems.Length; i++)
        {
            if (i >= CURR_PAGE_COUNT )
            {
                optionItems[i].SetAttr(true);
                if(CURR_PAGE_COUNT==i)
                    optionItems[i].AddClickListen(()=> {
                        UnLockPackage();
                    });

            }
            else
                optionItems[i].SetAttr(false);
        }
    }

    void UnLockPackage()
    {
        Control.audioManager.PlaySound("ui/yx_anniu");
        int type=0;
        int value=0;
        bool videoToUnlock=false;
        GetUnlockPackageConsum(ref type, ref value,ref videoToUnlock);
        // The free video option is offered only when the device reports a video ad and the config
        // entry allows it.
        videoToUnlock = GpDeviceInterface.existVideoAd && videoToUnlock;
        UnlockInventoryQuestion iEvent = new UnlockInventoryQuestion(type, value,videoToUnlock);
        QuestionGUI gui = null;
        if (!videoToUnlock)
            gui = new QuestionGUI(S._("确定开启该仓库栏?本次开启花费"), iEvent, type, value);
        else
            gui = new QuestionGUI(S._("确定开启该仓库栏?本次开启花费"), iEvent, false, null, S._("免费开启"), type, value);
        Control.guiManager.OpenGUI(gui);
    }

	/// <summary>
	/// 选中背包中物品的回调
	/// </summary>
	/// <param name="props"></param>
	void OnPackageItemSelected(Props props)
    {
        // Choosing an item in the bag silently clears the storage selection.
        SelectedItem(null,null,false);     
    }
    void FreeIcon()
    {
        // Only icons that were actually loaded are reset and released.
        for (int i = 0; i < allInventoryProps.Count; i++)
        {
            if (allInventoryProps[i].icon != null)
            {
                allInventoryProps[i].icon = null;
                Resource.FreeIcon(allInventoryProps[i].strIcon);
            }
        }
    }
    public override void Close()
    {
        FreeIcon();
        packageItem.Free();
    }

    /// <summary>
    /// A drag that starts in the bag area is handed to packageItem, which sets the direction and
    /// the dragged item. Otherwise the index is a storage slot, and a slot past the items on the
    /// current page starts no drag.
    /// </summary>
    bool OnBeginDrag(ref GameObject m_DraggingIcon, int index, int pos,Transform clickTrans)
	{
		iCurrDragDir = -1;
        if (pos == DragDropController.DRAG_AREA)
        {//背包拖拽
            return packageItem.OnBeginDrag(ref m_DraggingIcon, index,ref iCurrDragDir,ref dragProps);
        }
        dragProps = null;
        if (currShowProps.Count <= index)//仓库没有该节点信息
            return false;
		iCurrDragDir = 0;
		// The temporary icon is parented to this UI and moved last so it draws on top, and
		// raycastTarget is off so it does not block raycasts at the drop point.
		m_DraggingIcon = new GameObject("icon");
		m_DraggingIcon.transform.SetParent(trans,false);
		m_DraggingIcon.transform.SetAsLastSibling ();
		RawImage image = m_DraggingIcon.AddComponent<RawImage> ();
		image.raycastTarget = false;
		image.texture = allGameItem[index].GetIcon();
		image.SetNativeSize ();
        dragProps = currShowProps[index];
        return true;
    }

    void OnDrop(int index, int pos)
    {
        if (iCurrDragDir < 0)
            return;
        if (iCurrDragDir == 0)
        {//仓库拖拽至背包(从仓库取出)
            // Fullness is checked before removal, so a drop refused because the bag is full leaves
            // the item in storage.
            if (PropsManager.IsFull)
            {//背包满了
                Control.guiManager.OpenGUI(new TipsInfoGUI(2, S._("背包已满!")));
                dragProps = null;
                return;
            }
            allInventoryProps.Remove(dragProps);
            PropsManager.HandleGetProps(dragProps, false);
        }
        else
        {//背包拖拽至仓库(存入仓库)
            if (IsFull)
            {//仓库满了
                Control.guiManager.OpenGUI(new TipsInfoGUI(2, S._("仓库已满!")));
                dragProps = null;
                return;
            }
            // An equipped item is taken off through the player manager and the bag list is
            // refreshed; any other item is deleted from the bag. Either way it is then appended to
            // storage.
            if (dragProps.hadEquipment)
            {//装备中的装备卸下再存入
                Control.playerManager.DemountEquipment(dragProps.iSmallType, true);
                packageItem.ModifyPropsList();
            }
            else
                PropsManager.DelProp(dragProps);
            allInventoryProps.Add(dragProps);
        }
        // The current page is redrawn because removing an item shifts every later item forward by
        // one slot.
        OnToggleGroupValueChange(iCurrIndex, true,false);
        Control.audioManager.PlaySound("ui/yx_tuozhuai");
	}
    #region 界面事件处理
    public override void GUIEvent(int eventType)
    {
        Control.audioManager.PlaySound("ui/yx_anniu");
        switch (eventType)
        {
            // Event 0 closes the window; every event plays the button sound first.
            case 0:
                Control.guiManager.CloseGUI(iUiId);
                break;
        }
    }
    public override void Action()
    {
        if(gameObject==null)
            return;
        if (!isFocus)
            return;
        // A press inside outRect sets MySceneManager.isTouchGUIButton and closes the window
        // through event 0.
        if (Control.inputManager.GetMouseButtonDown(0))
        {
            clickPos = Control.inputManager.MousePosition;
            if (RectTransformUtility.RectangleContainsScreenPoint(outRect, clickPos))
            {
                MySceneManager.isTouchGUIButton = true;
                GUIEvent(0);
            }
        }
    }
    #endregion

}
