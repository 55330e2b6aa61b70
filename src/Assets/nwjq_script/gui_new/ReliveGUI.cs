/*
 * Runs the revive screen: a 9.4-second countdown offers a diamond revive, an optional free revive
 * through a video ad, or leaving. Action advances a two-state machine. In ECountDown the countdown
 * either times out into EVENT_CANCEL or is interrupted by a choice. In EBackToTown a message fades
 * in and the screen then waits for a tap on the back-to-town text. GUIEvent handles every button
 * as well as the timeout. A diamond revive goes through DoRelive, either directly or, after the
 * store closes, through OnStoreUiClose.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[System.Serializable]
public class ReliveGUI : IGUI
{
    //复活页面一共停留多久
    private const float RELIVE_BG_TIME = 0.67f;
    /// <summary>
    /// ECountDown runs the timer; EBackToTown follows EVENT_CANCEL and fades in the message.
    /// </summary>
    private enum EStatus
    {
        ECountDown = 0,
        EBackToTown,
    }

    private const int EVENT_BACKTOTOWN = 12101;
    private const int EVENT_RELIVE = 12102;
    private const int EVENT_CANCEL = 12103;
    private const int EVENT_FREE_RELIVE = 12104;

    private Button btn_relive, btn_free_relive, btn_cancel;
    private Text consumeValue;
    private Sprite[] CountDown;

    private Text txt_des, txt_back_to_town, txt_fuhuo, txt_free_fuhuo, txt_cancel;

    //倒计时起始时间
    private const float WAIT_TIME = 9.4f;
    /// <summary>
    /// Set to Time.time in Init and to -1 on cancel. Action only compares it with -1 to stop the
    /// countdown; the elapsed time itself lives in stayTime.
    /// </summary>
    private float startTime;
    //倒计时
    private float stayTime;
    //倒计时图片
    private Image img_number, img_relive;

    /// <summary>
    /// Working copy of txt_des's colour. Its alpha starts at 0.2 and is raised in EBackToTown until
    /// it reaches 1.
    /// </summary>
    private Color txt_des_color;

    /// <summary>
    /// Revive cost stored XORed with RandomValue; read and write it only through Consume.
    /// </summary>
    private int iConsume;
    private int RandomValue;

    private Image img_bg;
    private Material material;
    private Vector2 clickPos;
    private EStatus status;

    private Transform fuhuo_list;

    private bool isInBattle;
    public ReliveGUI(bool inbattle)
    {
        isInBattle = inbattle;
    }

    public override void Init()
    {
        iUiId = GUIDef.GUI_ReliveGUI;
        isFullScreen = true;

        // The key for Consume is picked before any cost is stored, so Consume = 0 below is encoded
        // under this key.
        RandomValue = UnityEngine.Random.Range(0, 50000);

        this.fuhuo_list = GameTools.GetComponent<Transform>(trans, "Fuhuo_List");

        this.btn_relive = GameTools.GetComponent<Button>(this.fuhuo_list, "Btn_fuhuo");
        this.btn_free_relive = GameTools.GetComponent<Button>(this.fuhuo_list, "Btn_mianfei_fuhuo");

        this.btn_relive.onClick.AddListener(delegate () {
            MySceneManager.isTouchGUIButton = true;
            this.GUIEvent(EVENT_RELIVE);
        });

        this.btn_cancel = GameTools.GetComponent<Button>(this.fuhuo_list, "Btn_bufuhuo");
        this.btn_cancel.onClick.AddListener(delegate () {
            this.GUIEvent(EVENT_CANCEL);
        });

        Consume = 0;

        // Entry n is the sprite shown while the whole seconds left equal n.
        this.CountDown = new Sprite[10];
        this.CountDown[0] = GameTools.GetComponent<Image>(trans, "Img_daojishi0").sprite;
        this.CountDown[1] = GameTools.GetComponent<Image>(trans, "Img_daojishi1").sprite;
        this.CountDown[2] = GameTools.GetComponent<Image>(trans, "Img_daojishi2").sprite;
        this.CountDown[3] = GameTools.GetComponent<Image>(trans, "Img_daojishi3").sprite;
        this.CountDown[4] = GameTools.GetComponent<Image>(trans, "Img_daojishi4").sprite;
        this.CountDown[5] = GameTools.GetComponent<Image>(trans, "Img_daojishi5").sprite;
        this.CountDown[6] = GameTools.GetComponent<Image>(trans, "Img_daojishi6").sprite;
        this.CountDown[7] = GameTools.GetComponent<Image>(trans, "Img_daojishi7").sprite;
        this.CountDown[8] = GameTools.GetComponent<Image>(trans, "Img_daojishi8").sprite;
        this.CountDown[9] = GameTools.GetComponent<Image>(trans, "Img_daojishi9").sprite;

        this.txt_des = GameTools.GetComponent<Text>(trans, "Txt_miaoshu");
        this.txt_des.text = S._("从此销声匿迹");
        this.txt_des.enabled = false;
        txt_des_color = this.txt_des.color;
        txt_des_color.a = 0.2f;
        this.txt_des.color = txt_des_color;

        this.txt_fuhuo = GameTools.GetComponent<Text>(this.btn_relive.transform, "Txt_fuhuo");
        this.txt_free_fuhuo = GameTools.GetComponent<Text>(this.btn_free_relive.transform, "Txt_mianfei_fuhuo");
        this.txt_fuhuo.text = S._("复活");
        this.txt_free_fuhuo.text = S._("免费复活");

        this.txt_cancel = GameTools.GetComponent<Text>(this.btn_cancel.transform, "Txt_cancel");
        this.txt_cancel.text = S._("离开");

        this.consumeValue = GameTools.GetComponent<Text>(this.btn_relive.transform, "Txt_xiaohao");

        this.txt_back_to_town = GameTools.GetComponent<Text>(trans, "Txt_fanhuizhucheng");
        this.txt_back_to_town.text = S._("点击此处返回主城\n（本次探险进度将会丢失）");
        this.txt_back_to_town.enabled = false;

        // 开始倒计时
        this.startTime = Time.time;

        this.img_relive = GameTools.GetComponent<Image>(this.btn_relive.transform, "Img_fuhuoxiaohaotubioa");
        // The countdown reuses the Img_daojishi5 image. Its own sprite was already copied into
        // CountDown[5] above, so swapping this image's sprite does not alter the array.
        this.img_number = GameTools.GetComponent<Image>(trans, "Img_daojishi5");

        img_bg = GameTools.GetComponent<Image>(trans, "Img_bg");
        material = img_bg.material;
        // _Range starts at RELIVE_BG_TIME and falls toward 0 as the countdown runs.
        material.SetFloat("_Range", RELIVE_BG_TIME);

        this.Consume = ChapterManager.GetReliveConsume();
        this.consumeValue.text = this.Consume.ToString();

        this.status = EStatus.ECountDown;

        //检查是否开启视频广告
        GpDeviceInterface.GetVideoAdStatus();
        this.btn_free_relive.onClick.AddListener(delegate () {
            GUIEvent(EVENT_FREE_RELIVE);
        });
        // The free revive is offered only when a video ad exists and iCurrReliveTime equals 1;
        // otherwise its button and label are hidden, although the listener stays attached.
        if (!GpDeviceInterface.existVideoAd || ChapterManager.iCurrReliveTime != 1)
        {
            //叛断该复活模式是否显示
            this.btn_free_relive.gameObject.SetActive(false);
            this.txt_free_fuhuo.enabled = false;
        }
    }


    /// <summary>
    /// XOR with the same key decodes: with RandomValue 100 and a cost of 30, iConsume holds 30 ^
    /// 100 = 122, and the getter returns 122 ^ 100 = 30.
    /// </summary>
    private int Consume
    {
        get
        {
            return this.iConsume ^ this.RandomValue;
        }
        set
        {
            this.iConsume = value ^ this.RandomValue;
        }
    }

    public override void Action()
    {
        if (!isFocus)
            return;

        switch (this.status)
        {
            case EStatus.ECountDown:
                {
                    if (this.startTime != -1)
                    {
                        // stayTime grows by the frame time; at 9.4 or more, the timeout is handled
                        // exactly as if the player chose to leave.
                        stayTime += Time.deltaTime;
                        if (stayTime >= WAIT_TIME)
                        {
                            this.GUIEvent(EVENT_CANCEL);
                        }
                        else
                        {
                            // The shader value falls linearly from 0.67 at the start to 0 at the
                            // timeout; at 4.7 s, halfway through, it is 0.335.
                            material.SetFloat("_Range", Mathf.Lerp(RELIVE_BG_TIME, 0f, stayTime / WAIT_TIME));

                            // The index is the whole seconds left: at stayTime 0 it is floor(9.4)
                            // = 9, and at 8.5 it is floor(0.9) = 0, so it stays within 0..9 while
                            // stayTime is below WAIT_TIME.
                            img_number.sprite = CountDown[Mathf.FloorToInt(WAIT_TIME - stayTime)];

                        }
                    }
                    break;
                }
            case EStatus.EBackToTown:
                {
                    // Alpha rises by the frame time from 0.2, so the back-to-town text appears
                    // about 0.8 s after the switch. From then on, a mouse release inside that text
                    // returns to town.
                    if (txt_des_color.a >= 1.0f)
                    {
                        this.txt_back_to_town.enabled = true;

                        if (Control.inputManager.GetMouseButtonUp(0))
                        {
                            clickPos = Control.inputManager.MousePosition;

                            //点击处理
                            if (RectTransformUtility.RectangleContainsScreenPoint(txt_back_to_town.rectTransform, clickPos))
                            {
                                this.GUIEvent(EVENT_BACKTOTOWN);
                            }

                        }

                    }
                    else
                    {
                        txt_des_color.a += Time.deltaTime;
                        this.txt_des.color = txt_des_color;
                    }


                    break;
                }
        }
    }

    public override void Close()
    {
        GpDeviceInterface.GoogleRemoveBanner();
    }

    public override void GUIEvent(int eventType)
    {
        // Every event marks the touch as a GUI button press and plays the click sound before
        // branching.
        MySceneManager.isTouchGUIButton = true;
        Control.audioManager.PlaySound("ui/yx_anniu");
        switch (eventType)
        {
            case EVENT_BACKTOTOWN:
                GpDeviceInterface.PlayInterstital(-1, -1);
                Control.mySceneManager.BackToTown(false, true);
                break;
            //选择放弃复活
            case EVENT_CANCEL:
                // Leaving hides the revive controls, stops the countdown by setting startTime to
                // -1, switches to EBackToTown and zeroes the background effect; the timeout in
                // Action reaches this same branch.
                this.img_number.enabled = false;

                this.btn_cancel.gameObject.SetActive(false);
                this.btn_relive.gameObject.SetActive(false);
                this.txt_fuhuo.enabled = false;
                this.txt_cancel.enabled = false;
                this.img_relive.enabled = false;
                this.txt_des.enabled = true;
                this.consumeValue.enabled = false;
                this.startTime = -1;

                this.status = EStatus.EBackToTown;

                material.SetFloat("_Range", 0);

                //播放音乐
                Control.audioManager.PlayMusic(EMUSIC_TYPE.EMUSIC_BACK_TO_TOWN);

                GpDeviceInterface.GoogleShowBanner(0, 14);
                break;

            //选择钻石复活
            case EVENT_RELIVE:
                // 检测是否有足够的钻石
                if (!PropsManager.CheckHadEnoughProps(1, this.Consume, true, this.OnStoreUiClose))
                    return;

                // DoRelive runs only when the diamond check passes. OnStoreUiClose is passed to
                // the check as a callback, and it repeats the check before reviving.
                this.DoRelive();
                break;

            //选择视频广告复活
            case EVENT_FREE_RELIVE:
                //播放
                GpDeviceInterface.PlayVideoAD(this.iUiId);
                break;
        }
    }

    public void OnStoreUiClose()
    {
        // Repeats the diamond check with its third argument false and no callback, and returns
        // without reviving if the cost is still not covered.
        if (!PropsManager.CheckHadEnoughProps(1, this.Consume, false, null))
            return;

        this.DoRelive();
    }

    /// <summary>
    /// Revives the player first, then takes Consume diamonds. In battle, the player is also sent
    /// from the current position to the battle entry point.
    /// </summary>
    private void DoRelive()
    {
        // 进行复活处理
        Control.playerManager.HandleRelivePlayer(false);

        // 扣钻石
        PlayerManager.currRecord.ModifyDiamond(-this.Consume, S._("复活"));

        if (this.isInBattle)
        {
            MySceneManager.currSceneLayout.WayToPoint(PlayerManager.currPlayerPos.CurrPosition, SceneLayout.curr_enter_battle_pos, Vector3.zero);
        }
    }
}
