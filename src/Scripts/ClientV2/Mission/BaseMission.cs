/*
 * Shared base for missions and achievements. It compares a current value with iNeedCount, derives
 * a coloured progress string and a status from them, and owns the current reward props. Each
 * Progress write raises onProgressModify. GeneralCurrAwrad builds the reward props, LoadIcon and
 * FreeIcon fetch and release their icons, and HandleGetAward hands each prop over and marks the
 * mission claimed.
 */
using System;
using UnityEngine;

/// <summary>
/// 任务，活动或成就的通用基类
/// </summary>
public class BaseMission
{
    public int iMissionId;
    public string strName;
    protected string strInfo;
    public string strDes;
    protected int iValue;
    public int iNeedCount;
    public string strLimitName;
    private MissionStatus iState = MissionStatus.ENotCompleted;
    public Props[] currReward; //当前奖励数组
    public bool saveFlag = true;

    public string Info
    {
        set
        {
            strInfo = value;
        }
    }

    private string strProgress;
    public string Progress
    {
        get { return strProgress; }
        set
        {
            strProgress = value;
            if (onProgressModify != null)
                onProgressModify(value);
        }
    }

    public MissionStatus State
    {
        get { return iState; }
        set { iState = value; }
    }

    /// <summary>
    /// 赋值转换为进度
    /// </summary>
    public int Value
    {
        get { return iValue; }
        // Example: with need 10, a value of 7 gives red "7/10" and ENotCompleted, and 12 gives
        // green "12/10". Reaching the need promotes only ENotCompleted; falling below it forces
        // ENotCompleted from any state.
        set
        {
            iValue = value;
            if (iValue >= iNeedCount)
            {
                Progress = string.Format("<color=green>{0}</color>/{1}", iValue, iNeedCount);
                if (State == MissionStatus.ENotCompleted)
                    State = MissionStatus.ECompleted;
            }
            else
            {
                State = MissionStatus.ENotCompleted;
                Progress = string.Format("<color=red>{0}</color>/{1}", iValue, iNeedCount);
            }
        }
    }

    public OnProgressModify onProgressModify;

    /// <summary>
    /// 生成当前奖励对象，并创建属性
    /// </summary>
    public void GeneralCurrAwrad(int award_id)
    {
        AwardGoods[] rewards = RewardManager.GetReward(award_id);
        // Replaces currReward with one prop per award entry. Free the old icons first if they were
        // loaded.
        currReward = new Props[rewards.Length];
        for (int i = 0; i < currReward.Length; i++)
        {
            currReward[i] = PropsManager.CreateProps(rewards[i].iGoods, rewards[i].iCount, false);
        }
    }

    #region 任务完成后领取奖励时的逻辑处理

    /// <summary>
    /// 处理任务领取奖励的逻辑
    /// </summary>
    public virtual void HandleGetAward(string name)
    {
        if (currReward != null)
        {
            for (int i = 0; i < currReward.Length; i++)
			{
                PropsManager.HandleGetProps(currReward[i], true, name);
            }
        }
        // Set after paying out, replacing any earlier state.
        State = MissionStatus.EHadGetReward;
    }
    #endregion

    public void LoadIcon()
    {
        if (currReward != null)
        {
            for (int i = 0; i < currReward.Length; i++)
            {
                // Icons are fetched at 60 by 60. Each LoadIcon call should be matched by a
                // FreeIcon call on the same props.
                currReward[i].icon = Resource.GetIcon(currReward[i].strIcon, 60, 60);
            }
        }
    }
    public void FreeIcon()
    {
        if (currReward != null && currReward != null)
        {
            for (int i = 0; i < currReward.Length; i++)
            {
                Resource.FreeIcon(currReward[i].strIcon);
            }
        }
    }
}
