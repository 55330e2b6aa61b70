/*
 * Shows a chapter's store wares in a scrolling list, shows a ware's details when it is clicked,
 * and buys one unit when a ware is dragged out of the store area and dropped. The ware list is
 * static, so it is kept between openings, while the row views in wareItemList are rebuilt on every
 * Init. The scroller callbacks AddItem, UnuseItem and DelItem keep wareItemList in step with the
 * rows the scroller creates, hides and deletes. Each row view stores its position in wareList as
 * Index, and DelItem shifts those positions when a ware is removed. Init loads one icon per ware
 * and Close frees them again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;

public class MysteryStoreGUI : IGUI
{
    UIPackageItem packageItem;
    UIPropsInfoItem propsInfoItem;
    DragDropController dragDropController;
    RectTransform outRect;
    Vector2 clickPos;
    UIMultiScroller multiScroller;
    /// <summary>
    /// Child transform "SteryMoudle", which holds the scroller and both arrow images; it is looked
    /// up once in Init.
    /// </summary>
    Transform steryMoudle;

    /// <summary>
    /// Shared by every instance and not cleared by Close, so a later opening for the same chapter
    /// shows the same wares, minus any removed by DelItem.
    /// </summary>
    public static List<Wares> wareList;
    static long last_chapterRefid = 0;   // 阶段更换则重新生成商品，否则限时商店不会刷新
    /// <summary>
    /// Row views the scroller currently has alive. Their order in this list is not their ware
    /// order; each one's Index is what links it to wareList.
    /// </summary>
    List<UINpcStorePropItem> wareItemList;
    /// <summary>
    /// Chapter passed to the constructor; Init compares it with last_chapterRefid to decide whether
    /// wareList is reused.
    /// </summary>
    long chapterRefid;
    Image img_right_flag;
    Image img_left_flag;

    public MysteryStoreGUI(long refid) : base()
    {
        chapterRefid = refid;
    }

    public override void Init()
    {
        iUiId = GUIDef.GUI_MysteryStoreGUI;
        isFullScreen = true;

        steryMoudle = trans.FindChild("SteryMoudle");
        multiScroller = GameTools.GetComponent<UIMultiScroller>(steryMoudle, "StorePropList");
        // The callbacks are assigned before the AddItem loop below, so the scroller has them when
        // entries are added.
        multiScroller.onAddItem = AddItem;
        multiScroller.onUnUseItem = UnuseItem;
        multiScroller.onDelItem = DelItem;

        propsInfoItem = new UIPropsInfoItem(this, trans.FindChild("PropsInfoItem"));
        packageItem = new UIPackageItem(this, trans.FindChild("PackageItem"), propsInfoItem, true);
        packageItem.InitAttr(false, true);
        packageItem.onSelectedItem = OnPackageItemSelected;


        dragDropController = trans.GetComponent<DragDropController>();
        dragDropController.onBeginDrag = OnBeginDrag;
        dragDropController.onDrop = OnDrop;
        // The scroller gets the same drag controller whose OnBeginDrag and OnDrop handlers are set
        // above.
        multiScroller.dragDropController = dragDropController;

        outRect = GameTools.GetComponent<RectTransform>(trans, "outRect");
        img_left_flag = GameTools.GetComponent<Image>(steryMoudle, "Img_zuojiantou");
        img_right_flag = GameTools.GetComponent<Image>(steryMoudle, "Img_youjiantou");

        Control.mySceneManager.mainCameraScript.FixedUIView(1f, 0.8f, 6f);

        if (wareList == null || last_chapterRefid != chapterRefid)
        {
            wareList = NpcWaresManager.GeneralWaresList(chapterRefid, false);
            // Sorted with the Wares type's own ordering, and only when the list is regenerated, so
            // a reused list keeps its order and its earlier removals.
            wareList.Sort();
            last_chapterRefid = chapterRefid;
        }

        // Runs on every Init, even for a reused list, because Close freed the icons; it must come
        // before the rows are added, since AddItem reads prop.icon.
        LoadIcon();

        // One scroller entry is added per ware, numbered 0 to Count-1; these numbers are the
        // wareList indices that AddItem and DelItem work with.
        wareItemList = new List<UINpcStorePropItem>();
        if (wareList != null)
            for (int i = 0; i < wareList.Count; i++)
            {
                multiScroller.AddItem(i);
            }
        multiScroller.OnValueChange(Vector2.zero);
        dragDropController.ModifyArea();

        // Arrow visibility depends on the ware count, so it is set after the list is final.
        CheckLeftRightFlag();
    }

    public override void Open()
    {
        base.Open();


        Control.audioManager.PlaySound("ui/yx_jiemian", 0f, 0f);
    }

    /// <summary>
    /// 从UI 显示销毁一个item
    /// </summary>
    /// <param name="index"></param>
    private void UnuseItem(int index)
    {
        // Only the tracking entry for the hidden row is dropped, and only the first one found;
        // wareList keeps the ware.
        for (int i = 0; i < wareItemList.Count; i++)
            if (wareItemList[i].Index == index)
            {
                wareItemList.RemoveAt(i);
                break;
            }
    }

    /// <summary>
    /// 彻底从数据源销毁
    /// </summary>
    private void DelItem(UIMultiScrollItem item)
    {
        // The ware is removed from the shared data before the views are renumbered, so wareList
        // and the Index values match again after the loop.
        wareList.RemoveAt(item.Index);

        // Views after the removed ware move down by one so they still point at the same Wares. For
        // example, deleting index 2 of five turns views 3 and 4 into 2 and 3. The view that
        // matched is remembered in ii, then freed and untracked.
        int ii = -1;
        for (int i = 0; i < wareItemList.Count; i++)
        {
            if (wareItemList[i].Index == item.Index)
                ii = i;
            else if (wareItemList[i].Index > item.Index)
                wareItemList[i].Index--;
        }

        wareItemList[ii].Free();
        wareItemList.RemoveAt(ii);
    }

    /// <summary>
    /// 添加一次显示
    /// </summary>
    private void AddItem(UIMultiScrollItem item)
    {
        // Wraps the scroller's row transform in a new view and fills it from the ware at the row's
        // index. The number shown is MaxCount, and the quality frame is picked from
        // CommonTexture.QualityIcon by the prop's Quality value.
        UINpcStorePropItem propsItem = new UINpcStorePropItem(this, item.trans);
        propsItem.Active();

        propsItem.Index = item.Index;
        propsItem.wares = wareList[item.Index];

        propsItem.SetQualityIcon(CommonTexture.QualityIcon[(int)wareList[item.Index].prop.Quality]);
        propsItem.SetIcon(wareList[item.Index].prop.icon);
        propsItem.SetNumber(wareList[item.Index].MaxCount.ToString());
        propsItem.SetSellFlag((int)wareList[item.Index].comsumeType);
        propsItem.SetPrice(wareList[item.Index].Price);

        // The ware is looked up through item.Index when the click happens, not when the row is
        // created. The package selection is then cleared, so only one side stays selected.
        propsItem.AddOnClickListen(delegate()
        {
            SelectedItem(propsItem, wareList[item.Index]);
            packageItem.UnSelectedItem();
        });

        wareItemList.Add(propsItem);
    }

    private void OnPackageItemSelected(Props props)
    {
        // Picking something in the package clears the store selection.
        SelectedItem(null, null);
    }

    UINpcStorePropItem selectedItem;
    /// <summary>
    /// Ware captured by OnBeginDrag; OnDrop buys it.
    /// </summary>
    Wares dragProps;

    /// <summary>
    /// Deselects the previous row and then stores the new one. A null item only clears the
    /// selection and leaves the info panel as it was. When an item is given, the panel shows its
    /// prop, the currency icon indexed by comsumeType, and the price. Passing click as false
    /// selects without the button sound.
    /// </summary>
    private void SelectedItem(UINpcStorePropItem item, Wares wares, bool click = true)
    {
        if (selectedItem != null)
        {
            selectedItem.SetSelected(false);
        }

        selectedItem = item;
        if (item != null)
        {
            propsInfoItem.ModifyProps(wares.prop, CommonTexture.EconomicIcon[(int)(wares.comsumeType)], wares.Price);
            selectedItem.SetSelected(true);
            if (click)
                Control.audioManager.PlaySound("ui/yx_anniu", 0f, 0f);
        }
    }


    /// <summary>
    /// Loads a 60 by 60 icon for each ware from its strIcon; Close frees them by the same name.
    /// </summary>
    private void LoadIcon()
    {
        if (wareList != null)
        {
            for (int i = 0; i < wareList.Count; i++)
            {
                wareList[i].prop.icon = Resource.GetIcon(wareList[i].prop.strIcon, 60, 60);
            }
        }
    }

    public override void Close()
    {
        // Only the icons are freed; wareList itself stays for the next opening.
        if (wareList != null)
        {
            for (int i = 0; i < wareList.Count; i++)
            {
                Resource.FreeIcon(wareList[i].prop.strIcon);
            }
        }

        packageItem.Free();
        Control.audioManager.PlaySound("ui/yx_jiemian", 0f, 0f);
    }
    /// <summary>
    /// Ware index taken from the dragged row's name in OnBeginDrag; OnDrop uses it to find the row
    /// to delete or update.
    /// </summary>
    int iDragIndex;

    /// <summary>
    /// -1 means no store drag is in progress, so OnDrop ignores the drop.
    /// </summary>
    int iCurrDragDir = -1;  //0: 商品拖动到背包  
    /// <summary>
    /// 拖动开始，实例化一个icon 
    /// </summary>
    private bool OnBeginDrag(ref GameObject m_DraggingIcon, int index, int pos, Transform clickTrans)
    {
        // The direction is reset first, so a drag that starts outside the store area leaves -1 and
        // its drop is ignored. An index at or past the number of live views rejects the drag.
        iCurrDragDir = -1;
        if (wareItemList.Count <= index)
        {
            return false;
        }
        if (pos == DragDropController.DRAG_AREA)
        {
            // The ware index is re-read from the second '_'-separated part of the clicked object's
            // name; for example, a name of "row_3" gives 3.
            string[] s = clickTrans.name.Split('_');
            index = int.Parse(s[1]);
            iDragIndex = index;

            iCurrDragDir = 0;
            m_DraggingIcon = new GameObject("icon");
            // The icon goes on the canvas as the last sibling so it is drawn above the window.
            // With raycastTarget off, it does not catch the pointer raycasts that detect where it
            // is dropped.
            m_DraggingIcon.transform.SetParent(Canvas.transform, false);
            m_DraggingIcon.transform.SetAsLastSibling();
            RawImage image = m_DraggingIcon.AddComponent<RawImage>();
            image.raycastTarget = false;
            image.texture = wareList[index].prop.icon;
            image.SetNativeSize();
            dragProps = wareList[index];
        }

        // A press outside the store area still returns true, but without an icon or a drag
        // direction.
        return true;
    }

    /// <summary>
    /// 拖动结束，购买拖到背包的商品
    /// </summary>
    private void OnDrop(int index, int pos)
    {
        // Tests run in order: no store drag, drop back in the store area, full package, then not
        // enough currency for comsumeType and Price. Each of these returns before any purchase is
        // made.
        if (iCurrDragDir < 0)
        {
            return;
        }

        if (iCurrDragDir == 0)
        {
            // 拖回商品区域不做处理
            if (pos == DragDropController.DRAG_AREA)
            {
                return;
            }

            // 背包满了
            if (PropsManager.IsFull)
            {
                Control.guiManager.OpenGUI(new TipsInfoGUI(2f, S._("背包已满!")));
                dragProps = null;
                return;
            }
            // 金币够用
            if (!PropsManager.CheckHadEnoughProps((int)dragProps.comsumeType, dragProps.Price, true))
            {
                return;
            }
            // On success the row is deleted from the scroller and the drag area is recalculated;
            // otherwise the row's count text is refreshed from MaxCount.
            if(dragProps.HandleBuy(1))
            {
                Debuger.LogError("DEL " + iDragIndex);
                multiScroller.DelItem(iDragIndex);

                if (dragDropController!=null)
                {
                    dragDropController.ModifyArea();
                }
            }
            else
            {
                for (int i = 0; i < wareItemList.Count; i++)
                {
                    if (wareItemList[i].Index == iDragIndex)
                    {
                        wareItemList[i].SetNumber(dragProps.MaxCount.ToString());
                        break;
                    }
                }
            }

            // A purchase can lower the ware count, so the arrows are checked again.
            CheckLeftRightFlag();
        }
    }

    private void CheckLeftRightFlag()
    {
        // Both arrows are shown only when there are more wares than visible rows. For example,
        // with 4 visible rows, 4 wares hide them and 5 show them.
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

    /// <summary>
    /// 所有的事件都发往这里处理
    /// </summary>
    public override void GUIEvent(int eventType)
    {
        // The button sound plays for every event. Event 0 closes this window, 103 opens StoreGUI,
        // and any other value does nothing more.
        Control.audioManager.PlaySound("ui/yx_anniu", 0f, 0f);
        switch (eventType)
        {
            case 0:
                Control.guiManager.CloseGUI(iUiId);
                break;
            case 103:
                Control.guiManager.OpenGUI(new StoreGUI(null));
                break;
            default:
                break;
        }
    }

    public override void Action()
    {
        // Works only while the window exists and has focus. A left press inside outRect closes the
        // window through event 0, and first sets MySceneManager.isTouchGUIButton.
        if (gameObject == null) return;
        if (!isFocus) return; //not focus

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

}
