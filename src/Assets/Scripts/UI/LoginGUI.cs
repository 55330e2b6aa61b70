/*
 * Login screen: a button starts the game through the Control given to the constructor, and an
 * optional notice panel can hide that button until the notice is closed. Init starts the login
 * music, and Close removes the banner ad when a saved record exists.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class LoginGUI : IGUI
{
    private const int ENTER_GAME = 11201;

    private Button enterGameBtn;
	private Transform notice;


	private Button btn_close_notice;

    private Control myControl;
	private bool showNotice = false;

    public LoginGUI(Control control, bool show_notice = false)
    {
        myControl = control;
		showNotice = show_notice;
    }
    public override void GUIEvent(int eventType)
    {
        Control.audioManager.PlaySound("ui/yx_anniu");
        switch (eventType)
        {
            case ENTER_GAME:
                myControl.BeginGame();
                break;
        }
    }

    public override void Close()
    {
        if (Control.isHadRecord)
            GpDeviceInterface.GoogleRemoveBanner();
    }

    public override void Init()
    {
        iUiId = GUIDef.GUI_LoginGUI;
        // The first Button found among the children is taken as the enter-game button, and the
        // notice's close button is looked up separately under Notice.
        enterGameBtn = gameObject.GetComponentInChildren<Button>();

		notice = GameTools.GetComponent<Transform> (trans , "Notice");

		btn_close_notice = GameTools.GetComponent<Button> (notice, "Btn_guanbi");

        if (enterGameBtn != null)
        {
            enterGameBtn.onClick.AddListener(() => {
				GUIEvent(ENTER_GAME);
            });
        }

		btn_close_notice.onClick.AddListener (() => {
			enterGameBtn.gameObject.SetActive(true);
			notice.gameObject.SetActive(false);
		});

		// With the notice shown, the enter button stays hidden until the notice's close button is
		// clicked; otherwise the notice is hidden at once.
		if (showNotice) {
			enterGameBtn.gameObject.SetActive(false);
		} else {
			notice.gameObject.SetActive(false);
		}
            


        Control.audioManager.PlayMusic(EMUSIC_TYPE.EMUSIC_LOGIN);

    }
}
