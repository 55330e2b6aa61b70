/*
 * Models a staged achievement. InitCondition parses "need,reward" pairs into the parallel NeedParm
 * and Reward lists, Init points the mission at stage 0, and CheckCondition feeds in new values.
 * EPlayerLevel and EStrengthenCount keep the highest value seen; other types accumulate through
 * the inherited Value setter. When a check first completes a stage, it notifies the tips and main
 * GUIs and may claim the award at once. HandleGetAward then pays out and moves to the next stage,
 * checking the kept value against the new threshold.
 */
using System;
using System.Collections.Generic;

public class AchievementMission : BaseMission
{
    //成就类型
    public AchievementType Type;

    /// <summary>
    /// 目标限制
    /// </summary>
    public int iLimitValue;

    /// <summary>
    /// 各阶段的需求数值
    /// </summary>
    public int[] NeedParm;

    /// <summary>
    /// Parallel to NeedParm: Reward[i] is the award id for stage i.
    /// </summary>
    public List<int> Reward;

    /// <summary>
    /// Index of the current stage in NeedParm and Reward. It is reset by Init and advanced only by
    /// HandleGetAward.
    /// </summary>
    public int iCurrNeedIndex;
    /// <summary>
    /// When true, CheckCondition claims the award itself as soon as a stage completes.
    /// </summary>
    public bool autoGetAward;

    public AchievementMission()
    {
    }

    /// <summary>
    /// 初始化成就的数据
    /// </summary>
    public void Init()
    {
        // Must follow InitCondition. With no stages, it returns and leaves iNeedCount and the
        // reward unchanged.
        iCurrNeedIndex = 0;
        if (NeedParm == null || NeedParm.Length < 1)
            return;

        iNeedCount = NeedParm[iCurrNeedIndex];
        GeneralCurrAwrad(Reward[iCurrNeedIndex]);
        iValue = 0;

        switch (Type)
        {
            case AchievementType.EPlayerLevel:
                // 角色等级
                iValue = 1;	//主角等级就为1级，所以值关系成为1
                State = MissionStatus.ENotCompleted;
                Progress = string.Format("<color=red>{0}</color>/{1}", iValue, iNeedCount);
                break;
            case AchievementType.EStrengthenCount:
                iValue = 0;
                State = MissionStatus.ENotCompleted;
                // EStrengthenCount shows only a 0/1 flag, not the actual count.
                Progress = string.Format("<color=red>0</color>/1");
                break;
            default:
                // Other types go through the Value setter, which derives the colour and the state
                // from iValue and iNeedCount.
                Value = iValue;
                break;
        }
        GeneralDes();
    }

    /// <summary>
    /// 重新生成描述信息
    /// </summary>
    public void GeneralDes()
    {
        strDes = strInfo;
        // The placeholder order differs from Task.ModifyDes: here {0} is the need count and {1} is
        // strLimitName.
        if (strInfo.Contains(@"{1}"))
        {
            strDes = string.Format(strInfo, iNeedCount, strLimitName);
        }
        else if (strInfo.Contains(@"{0}"))
        {
            strDes = string.Format(strInfo, iNeedCount);
        }
    }

    /// <summary>
    /// 解析配置表数据
    /// </summary>
    public void InitCondition(string condition)
    {
        if (condition == null)
            return;

        // Example: "5,101|10,102" yields NeedParm [5,10] and Reward [101,102].
        string[] conditions = condition.Split('|');
        if (conditions == null || conditions.Length < 1)
            return;

        List<int> data = new List<int>();
        Reward = new List<int>();
        foreach (string conv in conditions)
        {
            string[] sub = conv.Split(',');
            if (sub == null || sub.Length < 2)
                continue;
            try
            {	//捕获转换失败的异常
                // Both numbers are parsed before data grows, and Reward.Add holds the second
                // parse. A bad entry therefore adds to neither list, and the two stay the same
                // length.
                int need = int.Parse(sub[0]);
                Reward.Add(int.Parse(sub[1]));
                data.Add(need);
            }
            catch (System.Exception) { }
        }
        NeedParm = data.ToArray();
        data.Clear();
        data = null;
    }

    #region 任务完成后领取奖励时的逻辑处理

    /// <summary>
    /// 领取奖励后，如果还有下一阶段，则初始化下一阶段并判定是否已达成
    /// </summary>
    public override void HandleGetAward(string name)
    {
        // The base class pays out currReward and sets EHadGetReward. At the last stage, that state
        // is kept.
        base.HandleGetAward(name);

        //还有下一阶段时，重新初始化
        if (iCurrNeedIndex + 1 < NeedParm.Length)
        {
            iCurrNeedIndex++;
            // Old reward icons are freed before currReward is replaced, then loaded for the new
            // props.
            FreeIcon();
            iNeedCount = NeedParm[iCurrNeedIndex];
            GeneralCurrAwrad(Reward[iCurrNeedIndex]);
            LoadIcon();
            // iValue carries over between stages. Example: stages [5,10,20] with level 12:
            // claiming stage 5 moves the target to 10, and 12 >= 10 completes it at once. This
            // path sends no completion notice.
            State = MissionStatus.ENotCompleted;
            switch (Type)
            {
                case AchievementType.EPlayerLevel:
                    // 角色等级
                    if (iValue >= iNeedCount)
                    {
                        State = MissionStatus.ECompleted;
                        Progress = string.Format("<color=green>{0}</color>/{1}", iValue, iNeedCount);
                    }
                    else
                    {
                        State = MissionStatus.ENotCompleted;
                        Progress = string.Format("<color=red>{0}</color>/{1}", iValue, iNeedCount);
                    }
                    break;

                case AchievementType.EStrengthenCount:
                    if (iValue >= iNeedCount)
                    {
                        State = MissionStatus.ECompleted;
                        Progress = string.Format("<color=green>1</color>/1");
                    }
                    else
                    {
                        State = MissionStatus.ENotCompleted;
                        Progress = string.Format("<color=red>0</color>/1");
                    }
                    break;

                default:
                    Value = iValue;
                    break;
            }
        }
        GeneralDes();
    }
    #endregion

    /// <summary>
    /// 检查成就是否达成
    /// </summary>
    public void CheckCondition(int value, int limit, bool is_init = false)
    {
        Debuger.Log("CheckCondition::" + Type.ToString() + "  currValue= " + iValue);
        // A positive iLimitValue ties the achievement to one limit; zero or less accepts any
        // limit.
        if (iLimitValue > 0 && iLimitValue != limit)
        {
            return;
        }

        // Captured so that notices fire only on the move into ECompleted, not on later checks.
        bool lastStateIsCompleted = (State == MissionStatus.ECompleted);	//是否上一次已经完成这个目标状态
        switch (Type)
        {
            case AchievementType.EStrengthenCount:
                // Only a larger value is taken, so these two types track a maximum that never
                // falls.
                if (value > iValue)
                {
                    //记录新值
                    iValue = value;
                    if (iValue >= iNeedCount)
                    {
                        Progress = string.Format("<color=green>1</color>/1");
                        // Only ENotCompleted is promoted, so a claimed stage stays EHadGetReward.
                        if (State == MissionStatus.ENotCompleted)
                            State = MissionStatus.ECompleted;
                    }
                    else
                    {
                        State = MissionStatus.ENotCompleted;
                        Progress = string.Format("<color=red>0</color>/1");
                    }
                }
                break;
            case AchievementType.EPlayerLevel:
                if (value > iValue)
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
                break;
            default:
                // is_init overwrites the total instead of adding to it.
                if (!is_init)
                    Value += value;
                else
                    Value = value;
                break;
        }
        Debuger.Log("CheckCondition::" + Type.ToString() + "  Value= " + iValue);
        // Checks with is_init set never notify, even when they complete the stage.
        if (is_init == false && State == MissionStatus.ECompleted && lastStateIsCompleted == false)
        {
            Statistics.OnMission(2, string.Format("成就任务:{0}", strName), string.Empty);
            Control.missionTipsGUI.OnMissionCompleted(this);
            Control.mainGUI.OnMissionModify(this, null);

            if (autoGetAward)
            {//如果是自动领取奖励的成就，则直接处理
                // Claiming here may advance the stage and complete the next one through
                // HandleGetAward, without another notice.
                HandleGetAward(S._("成就奖励"));
            }
        }
    }
}
