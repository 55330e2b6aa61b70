/*
 * Shows a yes/no prompt whose outcome is handed to an IGUIEvent. Both OK buttons call its
 * ProcessOK and the cancel button calls ProcessCancel. The window then closes itself even when the
 * handler already closed it or returned early. Buttons keep their prefab images unless label text
 * is given. A positive money amount switches to a layout that shows the amount with a currency
 * icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestionGUI : IGUI
{
    const int EVENT_OK = 10101;
    const int EVENT_CANCEL = 10102;

    private IGUIEvent guievent;
    private string question;
    private int money_type;

    //页面组件
    private Text txt_no_tex;
    private Text txt_had_tex;
    private Image imag_icon;
    private Text txt_money;
    private Button btn_ok;
    private Button btn_cancel;
    private Button btn_center_ok;
    private Text txt_ok;
    private Text txt_cancel;
    private Image img_ok;
    private Image img_cancel;
    private string strOk;
    private string strCancel;
    private bool onlyOkButton;
    /// <summary>
    /// Both constructors overwrite this -1 default; only values above zero select the money layout.
    /// </summary>
    private int toConsumeMoney = -1;

    /// <param name="question">询问提示信息</param>
    /// <param name="guievent">事件</param>
    public QuestionGUI(string question, IGUIEvent guievent, bool only_ok_button = false, string ok = null, string cancel = null, int money_type = 0, int money = 0)
    {
        this.question = question;
        this.guievent = guievent;
        this.strOk = ok;
        this.strCancel = cancel;
        this.onlyOkButton = only_ok_button;
        this.toConsumeMoney = money;
        this.money_type = money_type;
    }

    /// <summary>
    /// This overload leaves strOk and strCancel null and onlyOkButton false, so both side buttons
    /// show their images.
    /// </summary>
    public QuestionGUI(string question, IGUIEvent guievent, int money_type, int money)
    {
        this.question = question;
        this.guievent = guievent;
        this.toConsumeMoney = money;
        this.money_type = money_type;
    }

    //信息提示界面初始化
    public override void Init()
    {
        iUiId = GUIDef.GUI_QuestionGUI;
        txt_no_tex = GameTools.GetComponent<Text>(trans, "Txt_maizuanshitishi");
        txt_had_tex = GameTools.GetComponent<Text>(trans, "Txt_querenwenzi");
        txt_money = GameTools.GetComponent<Text>(trans, "Txt_huodejinbishu");
        imag_icon = GameTools.GetComponent<Image>(trans, "Img_jinbi");
        btn_ok = GameTools.GetComponent<Button>(trans, "Btn_queren");
        btn_cancel = GameTools.GetComponent<Button>(trans, "Btn_quxiao");
        btn_center_ok = GameTools.GetComponent<Button>(trans, "Btn_queren_center");
        txt_ok = GameTools.GetComponent<Text>(btn_ok.transform, "Txt_ok");
        txt_cancel = GameTools.GetComponent<Text>(btn_cancel.transform, "Txt_cancel");
        img_ok = GameTools.GetComponent<Image>(btn_ok.transform, "Img_queren");
        img_cancel = GameTools.GetComponent<Image>(btn_cancel.transform, "Img_quxiao");

        // In OK-only mode the centred button is the only one left visible; otherwise it is hidden.
        // Listeners are still added to all three buttons below.
        if (onlyOkButton)
        {
            btn_ok.gameObject.SetActive(false);
            btn_cancel.gameObject.SetActive(false);
        }
        else
        {
            btn_center_ok.gameObject.SetActive(false);
        }

        // A null label hides the text and keeps the image; a given label shows the text and hides
        // the image. The cancel button follows the same rule.
        if (strOk == null)
        {
            txt_ok.enabled = false;
        }
        else
        {
            txt_ok.text = strOk;
            img_ok.enabled = false;
        }

        if (strCancel == null)
        {
            txt_cancel.enabled = false;
        }
        else
        {
            txt_cancel.text = strCancel;
            img_cancel.enabled = false;
        }

        btn_ok.onClick.AddListener(() => { GUIEvent(EVENT_OK); });
        btn_center_ok.onClick.AddListener(() => { GUIEvent(EVENT_OK); });
        btn_cancel.onClick.AddListener(() => { GUIEvent(EVENT_CANCEL); });
        // With money 50 the amount reads "+50" next to EconomicIcon[money_type], and the question
        // goes in the second text. With money 0 or less the question goes in the first text and
        // the icon and amount are hidden. money_type must be a valid EconomicIcon index.
        if (toConsumeMoney > 0)
        {
            txt_money.text = string.Format("+{0}", toConsumeMoney);
            txt_no_tex.gameObject.SetActive(false);
            txt_had_tex.text = question;
            imag_icon.sprite = CommonTexture.EconomicIcon[money_type];
        }
        else
        {
            txt_no_tex.text = question;
            txt_had_tex.gameObject.SetActive(false);
            imag_icon.gameObject.SetActive(false);
            txt_money.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Drops both references. An event arriving after this skips the handler through the null
    /// checks but still closes.
    /// </summary>
    public override void Close()
    {
        question = null;
        guievent = null;
    }

    public override void GUIEvent(int eventType)
    {
        MySceneManager.isTouchGUIButton = true;
        Control.audioManager.PlaySound("ui/yx_anniu");
        switch (eventType)
        {
            case EVENT_OK:
                if (guievent != null)
                {
                    guievent.ProcessOK();
                }

                // Closes after the handler returns, even when the handler stopped early, for
                // example on missing funds.
                Control.guiManager.CloseGUI(iUiId);
                break;
            case EVENT_CANCEL:
                if (guievent != null)
                {
                    guievent.ProcessCancel();
                }

                Control.guiManager.CloseGUI(iUiId);
                break;
        }
    }
}
