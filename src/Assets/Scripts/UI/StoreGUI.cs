/*
 * Shows the full-screen store: Init adds one scroller entry per StoreManager.AllStore record after
 * calling Check on it, and wires buttons whose clicks all go through GUIEvent by event code.
 * Buying stamps the chosen record with this window's layout name and hands it to StoreManager, and
 * the award button claims the first-charge or daily first-charge award kept on the player record.
 * Init subscribes CheckFirChargeState to onFirChargeChange and Close removes it, then asks the
 * main GUI to refresh its store award state and runs the optional callback. Action closes the
 * window on a press outside the frame and the exchange button.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class StoreGUI : IGUI
{
    public const int EVENT_BUY      = 11901;
    public const int EVENT_FIR_CHARGE = 11902;
    public const int EVENT_DAILY_FIR_CHARGE = 11903;
    public const int EVENT_EXCHANGE_GUI = 11904;

    public const int MAX_FLAG = 3;

    /// <summary>
    /// Optional callback that Close invokes.
    /// </summary>
    private OnUIClose onUiClose;

    /// <summary>
    /// Badge images indexed by a store record's flag; slot 0 stays null, so flag 0 shows no badge.
    /// </summary>
    private Image[] flags;
    private Image flag_most_popular;
    private Image flag_best_value;


    private UIMultiScroller multiScroller;

    private List<UIStorePropItem> storePropItemList;

    private Image img_zhuchenglingqu;


    private Image dailyFirChargeGrayImage;
    private Image dailyFirChargeImage;

    private Image firChargeGrayImage;
    private Image firChargeImage;

    private Vector2 clickPos;
    private RectTransform outRect;
    private RectTransform awardRect;

    private List<StoreData> list;

    private Button btn_get_award;
    private Button btn_exchange;

    /// <summary>
    /// Action checks the award area only while this is true; CheckFirChargeState resets it to
    /// false.
    /// </summary>
    private bool showAward;
    /// <summary>
    /// Index into list of the last item clicked, read by EVENT_BUY.
    /// </summary>
    private int iClickIndex;
    public StoreGUI(OnUIClose uievent = null)
    {
        this.onUiClose = uievent;
    }

    public override void Init()
    {
        iUiId = GUIDef.GUI_StoreGUI;
        isFullScreen = true;

        Text txt_shouchongmiaoshu = GameTools.GetComponent<Text>(trans, "Txt_shouchongmiaoshu");
        txt_shouchongmiaoshu.text = S._("首充获双倍水晶及首充大礼包！");
        // The text is set but the label is hidden.
        txt_shouchongmiaoshu.gameObject.SetActive(false);

        flag_most_popular = GameTools.GetComponent<Image>(trans, "img_most_popular");
        flag_best_value = GameTools.GetComponent<Image>(trans, "img_best_value");

        flag_best_value.gameObject.SetActive(false);
        flag_most_popular.gameObject.SetActive(false);

        multiScroller = GameTools.GetComponent<UIMultiScroller>(trans, "Props_List");
        multiScroller.onAddItem = this.AddItem;
        btn_get_award = GameTools.GetComponent<Button>(trans, "Btn_get_award");

        storePropItemList = new List<UIStorePropItem>(); 

        btn_exchange = GameTools.GetComponent<Button>(trans, "Btn_exchange");
        flags = new Image[MAX_FLAG];
        flags[0] = null;
        flags[1] = flag_most_popular;
        flags[2] = flag_best_value;

        dailyFirChargeGrayImage = GameTools.GetComponent<Image>(trans, "img_meirishouchonglibao");
        dailyFirChargeImage = GameTools.GetComponent<Image>(trans, "img_meirishouchonglibao_liang");

        firChargeGrayImage = GameTools.GetComponent<Image>(trans, "img_shouchonglibao");
        firChargeImage = GameTools.GetComponent<Image>(trans, "img_shouchonglibao_liang");

        img_zhuchenglingqu = GameTools.GetComponent<Image>(trans, "img_zhuchenglingqu");

        // Scroller item indices are indices into this list, so AddItem and EVENT_BUY read records
        // by the same index.
        list = StoreManager.AllStore;

        if (list.Count > 0)
        {
            for (int i = 0; i < list.Count; i++)
            {
                list[i].Check();
                multiScroller.AddItem(i);
            }
        }
        outRect = GameTools.GetComponent<RectTransform>(trans, "img_dadikuang");

        CheckFirChargeState();
        // Close removes this handler again.
        PlayerManager.currRecord.onFirChargeChange += this.CheckFirChargeState;

        btn_get_award.onClick.AddListener(() =>
        {
            // Nothing is claimed while PlayerManager.IsInFuben is true; the first-charge award is
            // tried before the daily one, each only when gained but not yet taken.
            if (PlayerManager.IsInFuben)
            {
                return;
            }
            if (PlayerManager.currRecord.hadGainFirChargeAward && !PlayerManager.currRecord.hadGetFirChargeAward)
            {
                GUIEvent(EVENT_FIR_CHARGE);
            }
            else if (PlayerManager.currRecord.hadGainDailyFirChargeAward && !PlayerManager.currRecord.hadGetDailyFirChargeAward)
            {
                GUIEvent(EVENT_DAILY_FIR_CHARGE);
            }
        });

        btn_exchange.onClick.AddListener(() =>
        {
            GUIEvent(EVENT_EXCHANGE_GUI);
        });

        // The exchange button is hidden while PlayerManager.IsInFuben is true.
        btn_exchange.gameObject.SetActive(!PlayerManager.IsInFuben);


    }

    /// <summary>
    /// Called by the scroller for each item view; the record's flag must be between 0 and MAX_FLAG
    /// - 1 to index flags.
    /// </summary>
    private void AddItem(UIMultiScrollItem item)
    {
        UIStorePropItem propItem = new UIStorePropItem(item.trans);
        propItem.Index = item.Index;
        propItem.SetAttr(list[item.Index].strFinalPrice, 
                         list[item.Index].strIcon,
                         flags[list[item.Index].flag]);

        propItem.OnButtionClick(() =>
        {
            OnButtonClick(propItem);
        });
    }

    private void OnButtonClick(UIStorePropItem item)
    {
        this.iClickIndex = item.Index;
        GUIEvent(EVENT_BUY);
    }

    /// <summary>
    /// Hides all four first-charge images and img_zhuchenglingqu on every call and clears
    /// showAward, so after any record change these stay off in this window.
    /// </summary>
    public void CheckFirChargeState()
    {
        dailyFirChargeGrayImage.gameObject.SetActive(false);
        dailyFirChargeImage.gameObject.SetActive(false);

        firChargeGrayImage.gameObject.SetActive(false);
        firChargeImage.gameObject.SetActive(false);

        img_zhuchenglingqu.gameObject.SetActive(false);
        showAward = false;
    }

    public override void Action()
    {
        if (gameObject == null)
        {
            return;
        }
        if (!isFocus)
        {
            return;
        }
        if (Control.inputManager.GetMouseButtonDown(0))
        {
            clickPos = Control.inputManager.MousePosition;
            // A press inside outRect or on the exchange button keeps the window open; anything
            // else closes it through event 0.
            if (!RectTransformUtility.RectangleContainsScreenPoint(outRect, clickPos) 
                && !RectTransformUtility.RectangleContainsScreenPoint(btn_exchange.transform as RectTransform, clickPos))
            {
                if (!(showAward && RectTransformUtility.RectangleContainsScreenPoint(awardRect, clickPos)))
                {
                    GUIEvent(0);
                }
            }
        }
    }



    public override void Close()
    {
        PlayerManager.currRecord.onFirChargeChange -= this.CheckFirChargeState;
        Control.mainGUI.ModifyStoreAwardState();
        if (onUiClose != null)
        {
            onUiClose.Invoke();
        }
    }

    public override void GUIEvent(int eventType)
    {
        // Every event, including close, plays the button sound first.
        Control.audioManager.PlaySound("ui/yx_anniu", 0.0f, 0.0f);

        switch (eventType)
        {
            case 0:
                Control.guiManager.CloseGUI(iUiId);
                break;
            case EVENT_BUY:
                if (iClickIndex < 0)
                {
                    break;
                }
                // The record notes which window started the purchase, then one unit is bought with
                // no callback.
                this.list[iClickIndex].strOpenGUIName = GUIDef.GuiLayoutName(iUiId);
                StoreManager.StartBuyStore(this.list[iClickIndex], 1, null);
                iClickIndex = 0;
                break;
            case EVENT_FIR_CHARGE:
                if (Record.iFirstChargeStoreId > 0)
                {
                    StoreData data = StoreManager.GetStoreById(Record.iFirstChargeStoreId);
                    // The store id is cleared and hadGetFirChargeAward is set, so a second click
                    // finds nothing to claim.
                    Record.iFirstChargeStoreId = 0;
                    data.HandleGetFirChargeAward();

                    PlayerManager.currRecord.hadGetFirChargeAward = true;
                    CheckFirChargeState();
                }

                break;
            case EVENT_DAILY_FIR_CHARGE:
                if (Record.iDailyFriChargeStoreId > 0)
                {
                    StoreData data = StoreManager.GetStoreById(Record.iDailyFriChargeStoreId);
                    data.HandleGetDailyFirChargeAward();
                    Record.iDailyFriChargeStoreId = 0;

                    // Marking the daily award as taken makes the award button's daily branch skip
                    // on later clicks.
                    PlayerManager.currRecord.hadGetDailyFirChargeAward = true;
                    CheckFirChargeState();
                }
                break;
            case EVENT_EXCHANGE_GUI:
                Control.guiManager.OpenGUI(new ExchangeGUI());
                break;
        }
    }

}
