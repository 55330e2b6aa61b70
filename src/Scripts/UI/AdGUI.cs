/*
 * Offers a prop award for watching a video ad before a chapter starts, and keeps that award across
 * sessions. The pending award lives in static fields (template id, awarded count, use count), so
 * static callbacks and later sessions can reach it; SaveRecord and LoadRecord move these fields
 * through PlayerPrefs. Init reads the award from the chapter given to the constructor and shows
 * it. Yes asks the device layer to play the ad for this dialog's id, and No drops the award and
 * starts the chapter. HandleGetAward shows the gain dialog, and GetAward grants the props.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class AdGUI : IGUI
{
    Button btn_yes;
    Button btn_no;
    Text txt_title;
    Text txt_des;

    public static int iTemplateId;
    public static int iAwardCount;
    public static int iUseCount;

    string strIcon;

    /// <summary>
    /// Static so that the static HandleGetAward can start the chapter that the most recently
    /// constructed dialog was opened for.
    /// </summary>
    static Chapter currChapter;
    UIPackagePropItem propItem;

    public static bool toShowInsterInterstital;
    public static bool toGetAward;
    static GainPropsGUI.OnClose fp;

    public AdGUI(Chapter chapter)
    {
        currChapter = chapter;
    }

    public static void SaveRecord()
    {
        PlayerPrefs.SetInt(RecordId.PLAYAD_AWARD_TEMPLATE, iTemplateId);
        PlayerPrefs.SetInt(RecordId.PLAYAD_AWARD_COUNT, iAwardCount);
        PlayerPrefs.SetInt(RecordId.PLAYAD_AWARD_USE_COUNT, iUseCount);
    }

    public static void LoadRecord()
    {
        iTemplateId = PlayerPrefs.GetInt(RecordId.PLAYAD_AWARD_TEMPLATE);
        iAwardCount = PlayerPrefs.GetInt(RecordId.PLAYAD_AWARD_COUNT);
        iUseCount = PlayerPrefs.GetInt(RecordId.PLAYAD_AWARD_USE_COUNT);

        // Subscribes on every call, so calling this once per session keeps each use counted once.
        // From here on, each use of the award's template raises iUseCount.
        PropsManager.onUseProps += OnUseProp;
        PropsManager.onDSProps += OnDsProps;
    }

    public static void CheckAdAward(bool save)
    {
        if (save)
        {
            // Awarded minus used is what is left. For example, 3 awarded and 2 uses passes 1; with
            // 3 uses num is 0 and nothing is passed. Without save, the full awarded count is
            // passed.
            int num = iAwardCount - iUseCount;
            if (num > 0)
            {
                PropsManager.HandleUsePropsByTemplateId(iTemplateId, num);
            }
        }
        else
        {
            PropsManager.HandleUsePropsByTemplateId(iTemplateId, iAwardCount);
        }
        // Both branches end here in the no-award state: template -1 and zero counts.
        iTemplateId = -1;
        iAwardCount = 0;
        iUseCount = 0;
    }


    static void OnDsProps(Props prop)
    {
        OnUseProp(prop.iTempleteId, prop.iCurrStack);
    }

    static void OnUseProp(int templateId, int count)
    {
        if (iTemplateId == templateId)
        {
            // Counts one per event, not by the count argument, so OnDsProps with a stack of 5
            // still adds only 1.
            iUseCount++;
        }
    }

    public override void Init()
    {
        iUiId = GUIDef.GUI_AdGUI;

        propItem = new UIPackagePropItem(this, trans.GetComponent<Transform>("Award"));
        propItem.Nonuse();
        // The item stays disabled until the award below has been filled in.
        propItem.Enable = false;
        btn_no = trans.GetComponent<Button>("Btn_NO");
        btn_yes = trans.GetComponent<Button>("Btn_YES");
        txt_title = trans.GetComponent<Text>("Txt_biaotiwenzi");
        txt_des = trans.GetComponent<Text>("Txt_neirongwenzi");
        txt_title.text = S._("想要获得礼物吗?");
        txt_des.text    = S._("是否愿意通过观看一段视频来获得礼物？?");

        // The award comes from the chapter here, and its template and count overwrite any values
        // loaded by LoadRecord.
        Props props = currChapter.HandleGetAdAward();
        iTemplateId = props.iTempleteId;
        iAwardCount = props.iCurrStack;
        strIcon = props.strIcon;

        // Set Award
        propItem.Enable = true;
        propItem.Active();
        propItem.SetIsLock(false);
        propItem.SetIsNew(false);
        propItem.SetIcon(Resource.GetIcon(props.strIcon, 60, 60));
        propItem.SetNumber(props.iCurrStack, false);
        // The Quality enum, cast to int, indexes the quality icon table.
        propItem.SetQualityIcon(CommonTexture.QualityIcon[(int)(props.Quality)]);


        btn_yes.onClick.AddListener(
            () =>
            {
                GUIEvent(1);
            }
        );

        btn_no.onClick.AddListener(
            () =>
            {
                GUIEvent(0);
            }
        );
        toGetAward = false;
    }
    
    public static void HandleGetAward()
    {
        Control.guiManager.CloseGUI(GUIDef.GUI_AdGUI);
        toGetAward = true;
        List<UIPropTipsItem.PropTip> proptips = new List<UIPropTipsItem.PropTip>();
        proptips.Add(new UIPropTipsItem.PropTip(PropsManager.CreateProps(iTemplateId, iAwardCount)));
        // The gain dialog's close callback starts the stored chapter. It sets one relive only when
        // StartChapter reports success.
        Control.guiManager.OpenGUI(new GainPropsGUI(proptips, () => {
            if (Control.chapterManager.StartChapter(currChapter)) {
                ChapterManager.iCurrReliveTime = 1;
            }

        }));

        proptips.Clear();
    }
    public static void GetAward()
    {
        PropsManager.HandleGetProps(iTemplateId, iAwardCount, true);
        // The use count restarts at zero while iTemplateId stays set, so later uses of the granted
        // props keep counting against this award.
        iUseCount = 0;
        toGetAward = false;
    }

    public override void GUIEvent(int eventType)
    {
        Control.audioManager.PlaySound("ui/yx_anniu");

        switch (eventType)
        {
            case 0:
                // Declining clears the static award in memory only. PlayerPrefs keeps the old
                // values until SaveRecord runs.
                iTemplateId = -1;
                iAwardCount = 0;
                iUseCount = 0;
                if (Control.chapterManager.StartChapter(currChapter))
                {
                    ChapterManager.iCurrReliveTime = 1;
                }

                break;
            case 1:
                if (!GpDeviceInterface.existVideoAd)
                {
                    // When no ad is ready, only a message is posted and the dialog stays open.
                    GpDeviceInterface.PostMsg("please wait,the video is loading…");
                }
                else
                {
                    GpDeviceInterface.PlayVideoAD(iUiId);
                }

                break;
        }
    }

    public override void Close()
    {
        // Releases the icon that Init loaded through strIcon.
        Resource.FreeIcon(strIcon);
    }
}
