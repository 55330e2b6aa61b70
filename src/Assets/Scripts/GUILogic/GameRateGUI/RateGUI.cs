/*
 * Shows a prompt that asks the player to rate the game. Init fills the labels and connects both
 * buttons to GUIEvent. On OK, GUIEvent marks the current record as rated, calls
 * GpDeviceInterface.GoogleLike and closes the window. On cancel it only closes the window.
 */
using UnityEngine;
using UnityEngine.UI;


public class RateGUI : IGUI
{
    const int EVENT_OK = 133301;
    const int EVENT_CANCEL = 13302;

    private Text txt_tip;
    private Text txt_des;
    private Button btn_ok;
    private Button btn_cancel;
    private Text txt_ok;
    private Text txt_cancel;

    public RateGUI()
    {
    }

    public override void Init()
    {
        // Set before anything else, because GUIEvent passes iUiId to CloseGUI for both buttons.
        iUiId = GUIDef.GUI_RateGUI;
        txt_tip = GameTools.GetComponent<Text>(trans, "Txt_youximingcheng");
        txt_tip.text = S._("喜欢地宫勇士 吗？");
        txt_des = GameTools.GetComponent<Text>(trans, "Txt_pingjiayuyan");
        txt_des.text = S._("请您给予五星好评。\n谢谢支持！");
        btn_ok = GameTools.GetComponent<Button>(trans, "Btn_qupingjia");
        btn_cancel = GameTools.GetComponent<Button>(trans, "Btn_bupingjia");
        txt_ok = GameTools.GetComponent<Text>(btn_ok.transform, "Txt_pingjia");
        txt_cancel = GameTools.GetComponent<Text>(btn_cancel.transform, "Txt_zanbupingjia");

        txt_ok.text = S._("马上评价");
        txt_cancel.text = S._("不，谢谢");

        btn_ok.onClick.AddListener(() => { GUIEvent(EVENT_OK); });
        btn_cancel.onClick.AddListener(() => { GUIEvent(EVENT_CANCEL); });
    }

    public override void Close()
    {
    }

    public override void GUIEvent(int eventType)
    {
        // Set before the switch, so any event code, including an unknown one, flags the touch as a
        // GUI button press and plays the sound.
        MySceneManager.isTouchGUIButton = true;
        Control.audioManager.PlaySound("ui/yx_anniu");
        switch (eventType)
        {
            case EVENT_OK:
                // The rated flag goes on the current record first, before the device call and the
                // close.
                PlayerManager.currRecord.isHadRate = true;
                GpDeviceInterface.GoogleLike();
                Control.guiManager.CloseGUI(iUiId);
                break;
            case EVENT_CANCEL:
                Control.guiManager.CloseGUI(iUiId);
                break;
        }
    }
}
