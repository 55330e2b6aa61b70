/*
 * Displays one mission row with its description, reward icons and a claim area whose look depends
 * on the mission state. ModifyAttr frees the previous reward icons, binds the row to a Task,
 * attaches the caller's select and claim actions to the two buttons, adds one UIMissionAwardItem
 * per reward to the AwardList layout, then chooses between the claim button and the progress or
 * claimed label. SetActive only toggles the selection frame, and Free detaches and destroys the
 * row's GameObject.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using ComponentEngine;

public sealed class UIMissionAttrItem : UIBaseItem
{
    private Image img_xuanzhongkuang;
    private Text txt_miaoshu;
    private Button btn_selected;


    private Button btn_lingqujiangli;
    private Image img_yiwanchengdikuang;
    private Text txt_yiwancheng;

    private UILayoutGroup awardlist;
    private List<UIMissionAwardItem> awardItemList;

    /// <summary>
    /// The task last passed to ModifyAttr; the owning list reads it to find which task to claim.
    /// </summary>
    public Task currMission;

    public UIMissionAttrItem(IGUI gui, Transform trans) :
        base(gui, trans)
    {
        img_xuanzhongkuang = GameTools.GetComponent<Image>(trans, "Img_xuanzhongkuang");
        txt_miaoshu = GameTools.GetComponent<Text>(trans, "Txt_miaoshu");
        btn_selected = GameTools.GetComponent<Button>(trans, "Btn_sselected");


        btn_lingqujiangli = GameTools.GetComponent<Button>(trans, "Btn_lingqujiangli");
        // These two fields are looked up under the child names Img_jindudikuang and
        // Txt_renwujindu, not names matching the fields.
        img_yiwanchengdikuang = GameTools.GetComponent<Image>(trans, "Img_jindudikuang");
        txt_yiwancheng = GameTools.GetComponent<Text>(trans, "Txt_renwujindu");
        txt_yiwancheng.text = S._("领取");

        awardlist = GameTools.GetComponent<UILayoutGroup>(trans, "AwardList");
        awardItemList = new List<UIMissionAwardItem>();


        // The selection frame starts hidden until SetActive(true) is called.
        img_xuanzhongkuang.gameObject.SetActive(false);
    }

    public void SetActive(bool ok)
    {
        img_xuanzhongkuang.gameObject.SetActive(ok);
    }

    public void ModifyAttr(Task mission,UnityEngine.Events.UnityAction selected,UnityEngine.Events.UnityAction getAward)
    {
        // Freeing first makes a repeated ModifyAttr replace the reward icons instead of adding to
        // them.
        FreeAwardItem();
        currMission = mission;
        txt_miaoshu.text = mission.strDes;
        btn_selected.onClick.AddListener(selected);

        btn_lingqujiangli.onClick.AddListener(getAward);

        // Each reward contributes its icon name and its current stack count as text.
        for (int i = 0; i < mission.currReward.Length;i++)
        {
            UIMissionAwardItem item = new UIMissionAwardItem(uiLayout, awardlist.AddItem().transform);
            item.InitAttr(mission.currReward[i].strIcon, mission.currReward[i].iCurrStack.ToString());
            awardItemList.Add(item);
        }

        // A completed task shows the claim button; a claimed or unfinished task hides it and shows
        // the framed label, with either the claimed text or the task's Progress string. Any other
        // state leaves visibility as it was.
        switch(mission.State)
        {
            case MissionStatus.ECompleted:
                {
                    img_yiwanchengdikuang.gameObject.SetActive(false);
                    btn_lingqujiangli.gameObject.SetActive(true);
                    txt_yiwancheng.text = S._("领取");
                }
                break;
            case MissionStatus.EHadGetReward:
                {
                    btn_lingqujiangli.gameObject.SetActive(false);
                    img_yiwanchengdikuang.gameObject.SetActive(true);
                    txt_yiwancheng.text = S._("已领取");
                }
                break;
            case MissionStatus.ENotCompleted:
                {
                    btn_lingqujiangli.gameObject.SetActive(false);
                    img_yiwanchengdikuang.gameObject.SetActive(true);
                    txt_yiwancheng.text = mission.Progress;

                }
                break;
        }



    }

    private void FreeAwardItem()
    {
        // The layout is cleared only when reward icons were created, together with freeing each
        // icon item.
        if (awardItemList.Count > 0)
        {
            for (int i = 0; i < awardItemList.Count; i++)
                awardItemList[i].Free();
            awardlist.ClearAllItem();
            awardItemList.Clear();
        }
    }


    public override void Free()
    {
        // Unity destroys objects at the end of the frame, so detaching first takes the row out of
        // its parent's layout immediately.
        trans.SetParent(null);
        GameObject.Destroy(this.gameObject);
    }

  

}
