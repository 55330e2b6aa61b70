/*
 * Runs a full-screen potion shop. LoadPotionDataFromDat reads potion entries into the static
 * allPotion list, and Init has to run after it. Init wraps each potion in a Wares, loads icons and
 * registers one scroller entry per ware, and the AddItem callback builds a UINpcStorePropItem row
 * for each entry. Clicking a row goes through SelectedItem, which keeps a single selection, fills
 * the info panel and sets the grey overlay on the buy button from ExistSpecialMedicine. The buy
 * event checks the price with PropsManager before asking the player manager to buy, and a tap
 * inside outRect closes the window.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// 药水店界面
/// </summary>
public class PotionStoreGUI : IGUI
{
    const int EVENT_BUY = 13101;

    /// <summary>
    /// Filled by LoadPotionDataFromDat and shared by every shop instance. Init reads it with no
    /// null check, so loading must run first.
    /// </summary>
    private static List<Potion> allPotion;
    //页面界面
    private UIPackageItem packageItem;
    private UIPropsInfoItem propsInfoItem;
    private RectTransform outRect;
    private Vector2 clickPos;
    private UIMultiScroller multiScroller;
    private Transform steryMoudle;
    /// <summary>
    /// Rebuilt from allPotion on every Init. Rows look up their ware by scroller index, so the
    /// positions in this list must match the scroller's item indices.
    /// </summary>
    public static List<Wares> wareList;
    /// <summary>
    /// Holds the row views currently built by the scroller. UnuseItem and DelItem remove entries
    /// from it.
    /// </summary>
    private List<UINpcStorePropItem> wareItemList;
    private long chapterRefid;

    //翻页指示符
    private Image img_right_flag;
    private Image img_left_flag;

    //页面组件
    private Button btn_buy;
    private Image img_gray_buy;
    private Text txt_buy;

    private UINpcStorePropItem selectedItem;

    public PotionStoreGUI()
    {
    }

    public static void LoadPotionDataFromDat()
    {
        // The list is replaced before the file check, so a missing file leaves an empty shop
        // rather than the old entries.
        allPotion = new List<Potion>();
        FileIO fileIO = new FileIO("ti_yaoshui.dat", true);
        if (fileIO.CheckFile())
        {
            try
            {
                // Record layout: a short count, then per potion an int id, an int template id, one
                // byte for the currency type and an int price.
                int count = fileIO.GetShort();
                Debug.Log("ti_yaoshui = " + count);
                for (int i = 0; i < count; i++)
                {
                    Potion potion = new Potion();
                    potion.iId = fileIO.GetInt();
                    potion.iTempleteId = fileIO.GetInt();
                    potion.comsumeType = (EComsumeType)fileIO.GetByte();
                    potion.Price = fileIO.GetInt();
                    // Each potion gets one prop with count 1, built from its template. That prop
                    // supplies the icon, quality and small type used for display and buying.
                    potion.link_prop = PropsManager.CreateProps(potion.iTempleteId, 1);
                    allPotion.Add(potion);
                }
            }
            catch (Exception ex)
            {
                // A read error stops the loop and is logged. Potions read before the error stay in
                // the list, and the file is still closed below.
                Debug.LogError(ex.ToString());
            }
            fileIO.Close();
        }
    }

    //商店初始化
    public override void Init()
    {
        iUiId = GUIDef.GUI_PotionStoreGUI;
        isFullScreen = true;
        steryMoudle = trans.FindChild("SteryMoudle");
        multiScroller = GameTools.GetComponent<UIMultiScroller>(steryMoudle, "StorePropList");
        multiScroller.onAddItem = AddItem;
        multiScroller.onUnUseItem = UnuseItem;
        multiScroller.onDelItem = DelItem;
        propsInfoItem = new UIPropsInfoItem(this, trans.FindChild("PropsInfoItem"));
        packageItem = new UIPackageItem(this, trans.FindChild("PackageItem"), propsInfoItem, true);
        packageItem.InitAttr(false, true);
        packageItem.onSelectedItem = OnPackageItemSelected;

        outRect = GameTools.GetComponent<RectTransform>(trans, "outRect");

        img_left_flag = GameTools.GetComponent<Image>(steryMoudle, "Img_zuojiantou");
        img_right_flag = GameTools.GetComponent<Image>(steryMoudle, "Img_youjiantou");

        btn_buy = GameTools.GetComponent<Button>(steryMoudle, "Btn_yinyong");
        img_gray_buy = GameTools.GetComponent<Image>(btn_buy.transform, "Img_yingong_hui");
        txt_buy = GameTools.GetComponent<Text>(btn_buy.transform, "Txt_yinyong");
        txt_buy.text = S._("饮用");

        btn_buy.onClick.AddListener(() => { GUIEvent(EVENT_BUY); });

        Control.mySceneManager.mainCameraScript.FixedUIView(1, 0.8f, 6);
        // The buy button starts greyed because no row is selected yet.
        img_gray_buy.gameObject.SetActive(true);

        wareList = new System.Collections.Generic.List<Wares>();
        for (int i = 0; i < allPotion.Count; i++)
        {
            wareList.Add(new Wares(allPotion[i]));
        }
        // Icons must be loaded before rows are added, because AddItem reads prop.icon.
        LoadIcon();
        wareItemList = new System.Collections.Generic.List<UINpcStorePropItem>();
        if (wareList != null)
        {
            for (int i = 0; i < wareList.Count; i++)
            {
                // Entries are registered by wareList position; AddItem and DelItem rely on that
                // index.
                multiScroller.AddItem(i);
            }
        }

        multiScroller.OnValueChange(Vector2.zero);

        // When all wares fit in the visible area there is nothing to page to, so both arrows are
        // hidden. The null checks allow a layout without arrows.
        if (wareList.Count <= multiScroller.visibleCount)
        {
            if (img_left_flag != null)
            {
                img_left_flag.enabled = false;
            }
            if (img_right_flag != null)
            {
                img_right_flag.enabled = false;
            }
        }
    }

    public override void Open()
    {
        base.Open();
    }

    void UnuseItem(int index)
    {
        // Drops only the first view whose Index matches; the other views keep their indices.
        for (int i = 0; i < wareItemList.Count; i++)
        {
            if (wareItemList[i].Index == index)
            {
                wareItemList.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Removes the ware, then shifts every later view's Index down by one so it still points at its
    /// ware. For example, deleting index 2 turns views at 3 and 4 into 2 and 3. The matching view
    /// is then freed and removed.
    /// </summary>
    void DelItem(UIMultiScrollItem item)
    {
        wareList.RemoveAt(item.Index);
        int delI = -1;
        for (int i = 0; i < wareItemList.Count; i++)
        {
            if (wareItemList[i].Index == item.Index)
            {
                delI = i;
            }
            else if (wareItemList[i].Index > item.Index)
            {
                wareItemList[i].Index--;
            }
        }
        wareItemList[delI].Free();
        wareItemList.RemoveAt(delI);
    }

    /// <summary>
    /// Builds a row for the scroller slot from wareList at the slot's index, leaving the count text
    /// empty.
    /// </summary>
    void AddItem(UIMultiScrollItem item)
    {
        UINpcStorePropItem propsItem = new UINpcStorePropItem(this, item.trans);
        propsItem.Active();
        propsItem.Index = item.Index;
        propsItem.wares = wareList[item.Index];
        propsItem.SetQualityIcon(CommonTexture.QualityIcon[(int)wareList[item.Index].prop.Quality]);
        propsItem.SetIcon(wareList[item.Index].prop.icon);
        propsItem.SetNumber("");

        propsItem.SetSellFlag((int)wareList[item.Index].comsumeType);

        propsItem.SetPrice(wareList[item.Index].Price);
        // The ware is looked up through item.Index at click time. The bag selection is also
        // cleared, so only one side stays selected.
        propsItem.AddOnClickListen(delegate ()
        {
            SelectedItem(propsItem, wareList[item.Index]);
            packageItem.UnSelectedItem();
        });
        wareItemList.Add(propsItem);
    }

    void OnPackageItemSelected(Props props)
    {
        // Passing null deselects the shop row, which leaves the buy button greyed.
        SelectedItem(null, null);
    }

    /// <summary>
    /// Deselects the previous row and greys the buy button before storing the new one. With item
    /// null nothing else happens, so wares is not read. Otherwise the info panel shows the ware,
    /// and the grey overlay follows ExistSpecialMedicine for the prop's small type. Passing click
    /// false suppresses the sound.
    /// </summary>
    private void SelectedItem(UINpcStorePropItem item, Wares wares, bool click = true)
    {
        if (selectedItem != null)
        {
            selectedItem.SetSelected(false);
            img_gray_buy.gameObject.SetActive(true);
        }

        selectedItem = item;

        if (item != null)
        {
            propsInfoItem.ModifyProps(wares.prop, CommonTexture.EconomicIcon[(int)wares.comsumeType], wares.Price);
            selectedItem.SetSelected(true);
            img_gray_buy.gameObject.SetActive(Control.playerManager.ExistSpecialMedicine((ESundriesType)wares.prop.iSmallType));

            if (click)
            {
                Control.audioManager.PlaySound("ui/yx_anniu");
            }
        }
    }

    void LoadIcon()
    {
        if (wareList != null)
        {
            for (int i = 0; i < wareList.Count; i++)
            {
                wareList[i].prop.icon = Resource.GetIcon(wareList[i].prop.strIcon, 60, 60);
            }
        }
    }

    /// <summary>
    /// Releases the same strIcon keys that LoadIcon loaded, once for each ware.
    /// </summary>
    void FreeIcon()
    {
        if (wareList != null)
        {
            for (int i = 0; i < wareList.Count; i++)
            {
                Resource.FreeIcon(wareList[i].prop.strIcon);
            }
        }
    }

    public override void Close()
    {
        FreeIcon();
        packageItem.Free();
    }

    public override void GUIEvent(int eventType)
    {
        // The sound plays for every event, including the background close.
        Control.audioManager.PlaySound("ui/yx_anniu");
        switch (eventType)
        {
            case Constant.GUIEVENT_CLOSE:     //点背景关闭
                Control.guiManager.CloseGUI(iUiId);
                break;
            case EVENT_BUY:
                //选中了道具，且钱够，执行交易
                if (selectedItem != null)
                {
                    // Nothing happens if no row is selected or the price check fails. Diamond
                    // prices pass true as the third argument.
                    if (PropsManager.CheckHadEnoughProps((int)selectedItem.wares.comsumeType, selectedItem.wares.Price, selectedItem.wares.comsumeType == EComsumeType.EDiamond))
                    {
                        if (Control.playerManager.BuySpecialMedicine(selectedItem.wares.prop, (int)selectedItem.wares.comsumeType, selectedItem.wares.Price))
                        {
                            // After a successful purchase the button is greyed again.
                            img_gray_buy.gameObject.SetActive(true);
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Returns early once the window object is gone. While focused, a button-0 press inside outRect
    /// is flagged as a GUI touch and closes the shop through the same close event.
    /// </summary>
    public override void Action()
    {
        if (gameObject == null)
        {
            return;
        }
        if (isFocus)
        {
            if (Control.inputManager.GetMouseButtonDown(0))
            {
                clickPos = Control.inputManager.MousePosition;
                if (RectTransformUtility.RectangleContainsScreenPoint(outRect, clickPos))
                {
                    MySceneManager.isTouchGUIButton = true;
                    GUIEvent(Constant.GUIEVENT_CLOSE);
                }
            }
        }
    }
}
