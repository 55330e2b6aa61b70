/*
 * Shows the chapter list for one mode and starts the chapter the player picks. The scroller
 * requests items by index through AddItem, which builds one UIChapterItem per index and caches it
 * in chapterItemList. Clicking an open chapter stores its index in iClickIndex and raises
 * EVENT_ENTER_CHAPTER. GUIEvent then opens the ad offer for that chapter when a video ad is ready,
 * or starts the chapter directly. A completion-award button reflects the mode's current award
 * chapter, and a mouse press outside the frame closes the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ArchiveGUI : IGUI
{  
    const int EVENT_ENTER_CHAPTER = 101;
    Button btnPackageGUI;
    UIMultiScroller scroller;
    List<Chapter> chapterList;
    Dictionary<int, UIChapterItem> chapterItemList;
    int mode;
    int iClickIndex;


    RectTransform outRect;
    Vector2 clickPos;
    Button btn_awardClick;
    Text txt_award;
    Animation btn_animation;
    Chapter awardChapter;

    public ArchiveGUI(int mode)
    {
        this.mode = mode;
    }

    public override void Init()
    {
        iUiId = GUIDef.GUI_ArchiveGUI;

        chapterItemList = new Dictionary<int, UIChapterItem>();

        scroller = trans.GetComponent<UIMultiScroller>("ChapterList");
        btn_awardClick = trans.GetComponent<Button>("Btn_tongguanjiangli");
        btn_animation = btn_awardClick.GetComponent<Animation>();
        txt_award = btn_awardClick.GetComponentInChildren<Text>();

        scroller.onAddItem = AddItem;

        // Every chapter gets a scroller slot, closed ones included; AddItem decides how each one
        // looks.
        chapterList = ChapterManager.GetChapterList(mode);

        for (int i = 0; i < chapterList.Count; i++)
        {
            scroller.AddItem(i);
        }  

        outRect = trans.GetComponent<RectTransform>("Img_dikuang");

        CheckChapterAward();
    }

    void CheckChapterAward()
    {
        // Disabled first, so the button becomes clickable only in the finished branch.
        btn_awardClick.enabled = false;

        awardChapter = ChapterManager.GetCurrAwardChapter(mode);

        // If there is no award chapter, or its award has already been taken, the button and its
        // label are hidden.
        if (awardChapter == null || awardChapter.hadGetAward)
        {
            btn_awardClick.gameObject.SetActive(false);
            txt_award.enabled = false;
            return;
        }

        if (awardChapter.State == EChapterState.EFinish)
        {
            btn_animation.Play("store_scale");

            txt_award.enabled = false;
            btn_awardClick.enabled = true;

            // Listeners are cleared before adding because this method runs again after each claim
            // and would otherwise stack handlers.
            btn_awardClick.onClick.RemoveAllListeners();
            btn_awardClick.onClick.AddListener (
                ()=>
                {
                    ChapterManager.GetCurrChapterAward(mode);
                    // Re-running refreshes the button from whatever award chapter and state the
                    // manager reports after the claim.
                    CheckChapterAward();
                }
            );
        }
        else
        {
            btn_animation.Stop();
            txt_award.enabled = true;
            txt_award.text = string.Format(S._("到达{0}开启"), awardChapter.strAwardName);
        }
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

            // outRect is the frame. Any press outside it acts as the close event, including the
            // button sound.
            if (!RectTransformUtility.RectangleContainsScreenPoint(outRect, clickPos))
            {
                GUIEvent(0);
            }
        }
    }

    public override void GUIEvent(int eventType)
    {
        Control.audioManager.PlaySound("ui/yx_anniu");

        switch (eventType)
        {
            case 0:
                Control.guiManager.CloseGUI(iUiId);
                break;
            case EVENT_ENTER_CHAPTER:
                // With an ad ready, the chapter is handed to AdGUI, which starts it after the ad
                // or on decline. In either path, the relive count is set only when StartChapter
                // succeeds.
                if (GpDeviceInterface.existVideoAd)
                {
                    Control.guiManager.OpenGUI(new AdGUI(chapterList[iClickIndex]));
                }
                else
                {
                    if (Control.chapterManager.StartChapter(chapterList[iClickIndex]))
                    {
                        ChapterManager.iCurrReliveTime = 1;
                    }
                }
                break;
        } 
    }

    void AddItem(UIMultiScrollItem item)
    {
        // An item already built for this index is kept, so a repeated call for the same index does
        // nothing.
        if (chapterItemList.ContainsKey(item.Index))
        {
            return;
        }

        Chapter chapter = chapterList[item.Index];

        UIChapterItem chapterItem = new UIChapterItem(this, item.trans);

        if (chapter.State == EChapterState.EClose)
        {
            chapterItem.SetTxt("......");
            chapterItem.Enable = false;
            // Closed chapters are cached too, but they get no click listener.
            chapterItemList.Add(item.Index, chapterItem);
            return;
        }

        chapterItem.Enable = true;
        chapterItem.SetTxt(chapterList[item.Index].strName);

        chapterItemList.Add(item.Index, chapterItem);

        chapterItem.AddOnClickListen (
            ()=>
            {
                // The index is read from the captured item at the moment of the click.
                iClickIndex = item.Index;
                GUIEvent(EVENT_ENTER_CHAPTER);
            }
        );
    }
}
