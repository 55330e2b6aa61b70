/*
 * Lists up to MAX_COUNT tasks from RewardManager.allMission as UIMissionAttrItem rows whose select
 * and claim actions call back into this class. Claiming removes the task from that same list, lets
 * the task grant its reward, frees the row and, when enough tasks remain, shows the task now
 * sitting at the last visible index; then an open reward GUI is told to refresh. A placeholder
 * text is shown only when no tasks remain.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ComponentEngine;
public class UIMissionListItem : UIBaseItem
{
    public const int MAX_COUNT = 3;
    UILayoutGroup uiLayoutGroup;
    List<UIMissionAttrItem> missionAttrList;

    List<Task> missionList;
    UIMissionAttrItem selectedItem;

    Text txt_more_mission;

  

    public UIMissionListItem(IGUI gui, Transform trans) :
        base(gui, trans)
    {
        uiLayoutGroup = GameTools.GetComponent<UILayoutGroup>(trans, "MissionList");
        txt_more_mission = GameTools.GetComponent<Text>(trans, "Txt_jingqingqidai");
        txt_more_mission.text = S._("暂无更多任务，敬请期待！");
        missionAttrList = new List<UIMissionAttrItem>();

        missionList = RewardManager.allMission;
        // missionList is the same List object as RewardManager.allMission, so this sorts that list
        // in place and later removals change it too.
        missionList.Sort();
        if (missionList != null)
        {
            for (int i = 0; i < missionList.Count; i++)
            {
                // Only the first MAX_COUNT tasks get rows; the rest appear as claims free slots.
                if (i >= MAX_COUNT)
                    break;
                AddItem(uiLayoutGroup.AddItem().transform,i);
            }
        }
        
        txt_more_mission.gameObject.SetActive((missionList == null || missionList.Count <= 0));
    }

    void AddItem(Transform item,int index)
    {
        UIMissionAttrItem missionItem = new UIMissionAttrItem(uiLayout, item);
        missionItem.Index = index;
        // Both delegates capture this row, so clicks act on the row that was clicked.
        missionItem.ModifyAttr(missionList[index]
            , delegate() { SelectedItem(missionItem); }
            , delegate() { GetMissionAward(missionItem); });

        missionAttrList.Add(missionItem);
        
    }

    void GetMissionAward(UIMissionAttrItem missionItem)
    {
        // Removing from the shared list before granting the reward keeps the claimed task out of
        // any refilled slot.
        missionList.Remove(missionItem.currMission);
        missionItem.currMission.HandleGetAward(S._("任务奖励"));
        missionAttrList.Remove(missionItem);
        missionItem.Free();
        missionItem = null;
        // After a claim the list is one shorter, so index MAX_COUNT - 1 holds the next unshown
        // task; e.g. with 5 tasks, claiming one leaves 4 and index 2 gets a row.
        if (missionList.Count >= MAX_COUNT)
        {
            AddItem(uiLayoutGroup.AddItem().transform,MAX_COUNT - 1);
        }
        RewardGUI rewardGui = (RewardGUI)Control.guiManager.FindGUI(GUIDef.GUI_RewardGUI);
        if(rewardGui != null)
        {
            rewardGui.MoidfyAwardState();
        }

        txt_more_mission.gameObject.SetActive((missionList == null || missionList.Count <= 0));
    }

    /// <summary>
    /// Keeps a single selected row: the previous frame is hidden before the new one is shown.
    /// </summary>
    void SelectedItem(UIMissionAttrItem item)
    {
        if (selectedItem != null)
            selectedItem.SetActive(false);
        selectedItem = item;
        if (selectedItem != null)
            selectedItem.SetActive(true);
    }

    public override void Free()
    {
        for (int i = 0; i < missionAttrList.Count; i++)
        {
            missionAttrList[i].Free();
        }
    }




}
