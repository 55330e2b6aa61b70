/*
 * One mission built from a MissionBuilder row. It copies the texts, builds the reward, picks a
 * target id and name, and starts unfinished at 0 of iNeedCount. CheckCondition adds progress only
 * for the matching target. On first completion it notifies the tips and main GUIs along with a
 * newly built follow-up task, and reports to the achievement system.
 */
using System;
using UnityEngine;

/// <summary>
/// 单个子任务对象
/// 主要记录任务的目标参数信息，所属大类，当前值与目标值等等；
/// </summary>
public class Task : BaseMission, System.IComparable
{
    string strFubenInfo;
    public string strFubenDes;
    public TaskType Type;
    public int iBigType;
    public int iBuildIndex;
    public int iNeedIndex;
    public long buildTime;  //任务开始时间

    //目标限制，值为 ~ 时表示所有目标均可
    public string iLimitValue;

    public Task(MissionBuilder.MissionData data, int bigType, int build_index, int need_index = -1)
    {
        this.strFubenInfo = data.strFubenInfo;
        this.strInfo = data.strInfo;
        Type = data.Type;

        GeneralCurrAwrad(data.iAwardId);

        // iNeedCount is still 0 here, so the setter sees 0 >= 0 and marks the task completed. The
        // State and Progress assignments below overwrite that.
        Value = 0;
        iBigType = bigType;
        iBuildIndex = build_index;
        iNeedIndex = need_index;
        this.iNeedCount = data.iNeedCount;

        iLimitValue = null;
        if (data.strNeedIds != null && data.strNeedIds.Length > 0)
        {
            if (iNeedIndex < 0)
            {
                // Integer Random.Range excludes the upper bound, giving 0 to Length - 1.
                // strNeedNames needs at least as many entries as strNeedIds.
                iNeedIndex = UnityEngine.Random.Range(0, data.strNeedIds.Length);
            }
            iLimitValue = data.strNeedIds[iNeedIndex];
            strLimitName = data.strNeedNames[iNeedIndex];
        }

        State = MissionStatus.ENotCompleted;
        Progress = string.Format("<color=red>{0}</color>/{1}", iValue, iNeedCount);

        ModifyDes();
    }

    /// <summary>
    /// 生成详细的任务描述
    /// </summary>
    public void ModifyDes()
    {
        strDes = strInfo;
        this.strFubenDes = strFubenInfo;
        
        // Here {0} is strLimitName and {1} is the need count. The test on strInfo also decides how
        // strFubenInfo is formatted.
        if (strInfo.Contains("{1}"))
        {
            strDes = string.Format(strInfo, strLimitName, iNeedCount);
            this.strFubenDes = string.Format(strFubenInfo, strLimitName, iNeedCount);
        }
        else if (strInfo.Contains("{0}"))
        {
            strDes = string.Format(strInfo, strLimitName);
            this.strFubenDes = string.Format(strFubenInfo, strLimitName);
        }
    }

    /// <summary>
    /// 检测任务是否达成
    /// </summary>
    public void CheckCondition(int value, string need = null)
    {
        // Example: with iLimitValue "101", a call with need "102" is ignored, while a null limit
        // or "~" accepts any need.
        if (this.iLimitValue != null && !iLimitValue.Equals("~") && !iLimitValue.Equals(need))	//如果任务限制值不等于空，也不是要求所有目标，同时请求的目标和限制目标不等，则没有实际需求
        {
            return;
        }

        bool lastStateIsCompleted = (State == MissionStatus.ECompleted);	//上次任务是否完成
        // Progress accumulates; the Value setter decides completion.
        Value += value;
        if (lastStateIsCompleted == false && State == MissionStatus.ECompleted)	//如果上次是未完成，并且现在变成了完成状态，则需要发送任务提示信息
        {
            Control.missionTipsGUI.OnMissionCompleted(this);	//发送提示信息
            Statistics.OnMission(2, string.Format("任务:{0}", strName), string.Empty);	//统计代码
            // The follow-up task is built before the GUI call, so OnMissionModify receives both
            // the old and the new task.
            Task newMd = RewardManager.BuildTask(true);	//生成新任务
            Control.mainGUI.OnMissionModify(this, newMd);	//通知任务更新
            RewardManager.CheckAchieveMiisionCondition(AchievementType.EFinishMission, 1);	//通知成就系统判断是否有达成成就
        }
    }

    #region 任务完成后领取奖励时的逻辑处理

    public override void HandleGetAward(string name)
    {
        base.HandleGetAward(name);
    }

    #endregion

    #region IComparable 成员

    /// <summary>
    /// 优先比较任务的状态，然后同种状态的任务再比较大类
    /// </summary>
    public int CompareTo(object obj)
    {
        // Different states sort by descending underlying value; equal states fall back to
        // ascending iBigType.
        int onestate = (int)State;
        int otherstate = (int)((Task)obj).State;
        if (onestate == otherstate)
        {
            return this.iBigType.CompareTo(((Task)obj).iBigType);
        }
        return -onestate.CompareTo(otherstate);
    }
    #endregion
}
