/*
 * Defines tutorial guides that are parsed from delimited strings and checked at runtime. MyGuide
 * parses a trigger "type,param", conditions "type#a,b|type#a" and steps "type@params|type@params"
 * into objects. MeetTheConditions then requires every parsed condition to hold against player,
 * scene, inventory and GUI state. Each step splits its params on '#'. OpenUIGuideStep opens a GUI
 * on Start and reports EFinish when CheckUiClose sees the GUI id it recorded. For EOpenGUI
 * triggers, the trigger's GUI id picks which GUI's raycaster the guide overlay is built with.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public abstract class BaseGuideStep
{
    public bool isStart	=	false;
    public bool isFinish = false;
    public string[] parms;
    public MyGuideType type = MyGuideType.EOpenUI;
    public abstract GuideEvent Start(MyGuide guide);
    /// <summary>
    /// Null or empty input leaves parms null, so subclasses must check it; "3#120#45" gives
    /// ["3","120","45"].
    /// </summary>
    public BaseGuideStep(string parm)
    {
        if(parm == null || parm == string.Empty)
            return;
        parms = parm.Split('#');
    }

}

public class OpenUIGuideStep : BaseGuideStep
{

    EUIGuideType uiGuideType;
    /// <summary>
    /// Set by Start and compared in CheckUiClose; it is 0 until Start has run.
    /// </summary>
    int iGUI;
    public OpenUIGuideStep(string parm)
        : base(parm)
    {
        type = MyGuideType.EOpenUI;

        if (parms == null || parms.Length < 1)
            return;
        // The first param chooses the UI guide type; it passes through int.Parse, which throws on
        // non-numeric text, and then through a byte cast.
        uiGuideType = (EUIGuideType)(byte)(int.Parse(parms[0]));
    }

    /// <summary>
    /// The EA type opens the touch-move GUI. Every other type opens GuideGUI with this step's type
    /// and params and the raycaster of the trigger's GUI, or of the main GUI. The return value is
    /// always ENone; completion is reported only through CheckUiClose.
    /// </summary>
    public override GuideEvent Start(MyGuide guide)
    {
        switch(uiGuideType)
        {
            case EUIGuideType.EA:
                iGUI = GUIDef.GUI_TouchMoveGUI;
                Control.guiManager.OpenGUI(new TouchMoveGUI());
                break;
            default:
                iGUI = GUIDef.GUI_GuideGUI;
                IGUI nowTriggerGUI = null;
                // The trigger's GUI is consulted only when the trigger type is EOpenGUI, with
                // Fir_parm read as a GUI id.
                if(guide.Trigger != null && guide.Trigger.Type == MyGuide.ETrigger.EOpenGUI)
                {
                    try
                    {
                        int igui = int.Parse(guide.Trigger.Fir_parm);
                        if (igui == GUIDef.GUI_MainGUI)
                            nowTriggerGUI = Control.mainGUI;
                        nowTriggerGUI = Control.guiManager.FindGUI(igui);
                    }
                    catch (UnityException)
                    {
                    }
                }

                // The main GUI is the fallback when no trigger GUI was found.
                if(nowTriggerGUI == null)
                {
                    nowTriggerGUI = Control.mainGUI;
                }
                Control.guiManager.OpenGUI(new GuideGUI(this.uiGuideType, this.parms, nowTriggerGUI.Raycaster));
                break;
        }

        return GuideEvent.ENone;

    }

    /// <summary>
    /// For example, after the EA type has started, closing GUI_TouchMoveGUI returns EFinish, and
    /// any other id returns ENone.
    /// </summary>
    public GuideEvent CheckUiClose(int igui)
    {
        if (iGUI == igui)
        {
            return GuideEvent.EFinish;
        }

        return GuideEvent.ENone;
    }
}

public class MyGuide
{
    public int iGuideId;
    public int iMaxTime;
    public int iCurrTime;
    public int iCounterFlag;
    public MyGuideCondition[] Conditions;
    public MyGuideTrigger Trigger;

    /// <summary>
    /// Steps are kept in string order; an entry is null when its type has no case in ComputeSteps.
    /// </summary>
    public List<BaseGuideStep> AllSteps;

    public MyGuide()
    {
    }

    /// <summary>
    /// "2,15" gives Type 2 and Fir_parm "15". Fewer than two parts leaves Trigger unchanged, extra
    /// parts are ignored, and a non-numeric type throws.
    /// </summary>
    public void ComputeTrigger(string str_trigger)
    {
        if(str_trigger == null)
            return;
        string[] triggers = str_trigger.Split(',');
        if(triggers == null || triggers.Length < 2)
            return;

        Trigger = new MyGuideTrigger();
        Trigger.Type = (ETrigger)int.Parse(triggers[0]);
        Trigger.Fir_parm = triggers[1];
    }

    /// <summary>
    /// "2#10,20|3#1001" yields a level 10–20 condition and a scene 1001 condition. Groups without
    /// '#' are skipped, and parse failures drop that group silently. Null input keeps the old
    /// Conditions.
    /// </summary>
    public void ComputeConditions(string str_condition)
    {
        if (str_condition == null)
            return;
        string[] groups = str_condition.Split('|');
        if (groups == null || groups.Length < 1)
            return;

        List<MyGuideCondition> listConditions = new List<MyGuideCondition>();
        foreach (string item in groups)
        {
            string[] pair = item.Split('#');
            if (pair == null || pair.Length < 2)
                continue;

            try
            {
                MyGuideCondition guiCondition;
                guiCondition = new MyGuideCondition();
                guiCondition.Type = (ECondition)int.Parse(pair[0]);
                guiCondition.parms = pair[1].Split(',');
                listConditions.Add(guiCondition);
            }
            catch (Exception)
            {
            }
        }

        Conditions = listConditions.ToArray();
    }
    /// <summary>
    /// 计算顺序的步骤
    /// </summary>
    /// <param name="str_step"></param>
    public void ComputeSteps(string str_step, string guide_name)
    {
        // Null input keeps the old AllSteps; otherwise the list is rebuilt. Each "type@params"
        // piece with fewer than two parts is skipped, and EOpenUI pieces become an OpenUIGuideStep
        // built from the text after '@'.
        if(str_step == null)
            return;
        AllSteps = new List<BaseGuideStep>();
        string[] allStepStr = str_step.Split('|');
        for (int iStep = 0; iStep < allStepStr.Length; iStep++)
        {
            if (allStepStr[iStep] == null)
                continue;

            string[] stepArr = allStepStr[iStep].Split('@');
            if(stepArr.Length < 2)
                continue;
            // The type goes through int.Parse and then a byte cast, so non-numeric text throws out
            // of this method.
            MyGuideType guideStepType = (MyGuideType)(byte)(int.Parse(stepArr[0]));

            BaseGuideStep guideStep = null;
            switch(guideStepType)
            {
                case MyGuideType.EOpenUI:
                    guideStep = new OpenUIGuideStep(stepArr[1]);
                    break;
            }
            AllSteps.Add(guideStep);
        }
    }

    /// <summary>
    /// 运用各种条条件判断，触发新手引导
    /// </summary>
    /// <returns></returns>
    public bool MeetTheConditions()
    {
        // A guide with no conditions always passes.
        if (Conditions == null || Conditions.Length < 1)
            return true;

        for (int i = 0; i < Conditions.Length; i++)
        {
            MyGuideCondition condition = Conditions[i];
            // An exception inside one condition, such as a missing param or bad number, is logged
            // and the loop moves on, so that condition counts as passed.
            try
            {
                // Condition types with no case here add no check and pass.
                switch (condition.Type)
                {
                    case ECondition.ECurrLevel:
                        // The level range is inclusive: params "10","20" pass for level 10, 15 or
                        // 20.
                        if (!(PlayerManager.currPlayer.Level >= int.Parse(condition.parms[0]) && PlayerManager.currPlayer.Level <= int.Parse(condition.parms[1])))
                            return false;
                        break;
                    case ECondition.ECurrScene:
                        if (MySceneManager.sceneCore.iBaseId != int.Parse(condition.parms[0]))
                            return false;
                        break;
                    case ECondition.EShowGUI:
                        // A missing flag means 1, which requires the GUI to be open; any other
                        // flag requires it to be closed.
                        int showFlag = 1;
                        if (condition.parms.Length > 1)
                            showFlag = int.Parse(condition.parms[1]);
                        bool guiOpened = Control.guiManager.FindGUI(int.Parse(condition.parms[0])) != null;
                        if (showFlag == 1)
                        {
                            if (!guiOpened)
                                return false;
                        }
                        else if (guiOpened)
                        {
                            return false;
                        }
                        break;
                    case ECondition.ESceneState:
                        // EClose requires the chapter to be closed and EFinish requires it to be
                        // finished; any other needed state passes while the chapter is anything
                        // but closed.
                        if (condition.parms.Length < 2)
                            return false;
                        EChapterState needState = (EChapterState)int.Parse(condition.parms[1]);
                        EChapterState chapterState = ChapterManager.GetChapterState(int.Parse(condition.parms[0]));
                        if (needState == EChapterState.EClose)
                        {
                            if (chapterState != EChapterState.EClose)
                                return false;
                        }
                        else if (needState == EChapterState.EFinish)
                        {
                            if (chapterState != EChapterState.EFinish)
                                return false;
                        }
                        else if (chapterState == EChapterState.EClose)
                        {
                            return false;
                        }
                        break;
                    case ECondition.EReliveTime:
                        if (ChapterManager.iCurrReliveTime != int.Parse(condition.parms[0]))
                            return false;
                        break;
                    case ECondition.EHadProp:
                        int propId = int.Parse(condition.parms[0]);
                        int propCount = int.Parse(condition.parms[1]);
                        // With the default flag, the player needs at least propCount of the item,
                        // e.g. "501,3" fails with 2. A flag of 0 requires fewer than propCount,
                        // and any other flag acts like 1.
                        int hadFlag = 1;
                        if (condition.parms.Length > 2)
                            hadFlag = int.Parse(condition.parms[2]);
                        if (hadFlag == 0)
                        {
                            if (PropsManager.GetPropsCount(propId) >= propCount)
                                return false;
                        }
                        else if (PropsManager.GetPropsCount(propId) < propCount)
                        {
                            return false;
                        }
                        break;
                    case ECondition.EPlayerHp:
                        int hpLimit = int.Parse(condition.parms[0]);
                        // With the default flag 0 the check passes only while the HP ratio is
                        // below the limit; flag 1 requires it to be at or above the limit.
                        int hpFlag = 0;
                        if (condition.parms.Length > 1)
                            hpFlag = int.Parse(condition.parms[1]);
                        float hpRatio = PlayerManager.currPlayerFightAttr.CurrHpRatio;
                        if (hpFlag == 1)
                        {
                            if (hpRatio < hpLimit)
                                return false;
                        }
                        else if (hpRatio >= hpLimit)
                        {
                            return false;
                        }
                        break;
                    case ECondition.EPackage:
                        int packageLimit = int.Parse(condition.parms[0]);
                        // With the default flag 0 the check passes when free bag slots are below
                        // the limit; flag 1 requires at least the limit.
                        int packageFlag = 0;
                        if (condition.parms.Length > 1)
                            packageFlag = int.Parse(condition.parms[1]);
                        int surplusCount = PropsManager.GetSurplusPackageCount();
                        if (packageFlag == 1)
                        {
                            if (surplusCount < packageLimit)
                                return false;
                        }
                        else if (surplusCount >= packageLimit)
                        {
                            return false;
                        }
                        break;
                    case ECondition.ESkillPoint:
                        // All three params are required, with no defaults; flag 1 requires used
                        // points at or above the limit, and any other flag requires fewer.
                        byte pointType = byte.Parse(condition.parms[0]);
                        int pointLimit = int.Parse(condition.parms[1]);
                        int pointFlag = int.Parse(condition.parms[2]);
                        int usedPoint = PlayerManager.currRecord.GetUseStatpoint(pointType);
                        if (pointFlag == 1)
                        {
                            if (usedPoint < pointLimit)
                                return false;
                        }
                        else if (usedPoint >= pointLimit)
                        {
                            return false;
                        }
                        break;
                    case ECondition.ESkillCount:
                        int skillLimit = int.Parse(condition.parms[0]);
                        // With the default flag 1 the player needs at least skillLimit learned
                        // skills; other flags require fewer.
                        int skillFlag = 1;
                        if (condition.parms.Length > 1)
                            skillFlag = int.Parse(condition.parms[1]);
                        int skillCount = PlayerManager.CurrSkillList.Count;
                        if (skillFlag == 1)
                        {
                            if (skillCount < skillLimit)
                                return false;
                        }
                        else if (skillCount >= skillLimit)
                        {
                            return false;
                        }
                        break;
                    case ECondition.EBackToTownType:
                        if (MySceneManager.BackToTownType != int.Parse(condition.parms[0]))
                            return false;
                        break;
                    case ECondition.EGuideStatus:
                        int guideId = int.Parse(condition.parms[0]);
                        int guideFlag = 1;
                        if (condition.parms.Length > 1)
                            guideFlag = int.Parse(condition.parms[1]);
                        // The id and flag are passed through to the guide manager's status check.
                        if (!Control.myGuideManager.CheckGuideStatus(guideId, guideFlag))
                            return false;
                        break;
                }
            }
            catch (Exception ex)
            {
                Debuger.LogError(ex.ToString());
            }
        }
        return true;
    }

	/// <summary>
	/// The values match the number in the first comma field of a trigger string; OpenUIGuideStep
	/// reacts only to EOpenGUI.
	/// </summary>
	public enum ETrigger : int
	{
		/// <summary>
		/// 进入某场景
		/// </summary>
		EEnterScene = 1,
		/// <summary>
		/// 由某GUI打开
		/// </summary>
		EOpenGUI = 2,
		/// <summary>
		/// 由某GUI关闭
		/// </summary>
		ECloseGUI = 3,
		/// <summary>
		/// 获得某物品
		/// </summary>
		EGetProps = 4,
		/// <summary>
		/// 升级到某级
		/// </summary>
		ELevelUp = 5,
		/// <summary>
		/// 玩家死亡
		/// </summary>
		EPlayerDie = 6,
		/// <summary>
		/// 结束某新手引导
		/// </summary>
		EFinishGuide = 7,
	}

    /// <summary>
    /// The values match the number before '#' in each condition group.
    /// </summary>
    public enum ECondition : int
    {
        /// <summary>
        /// 任务状态
        /// </summary>
        EMissionStatus = 1,
        /// <summary>
        /// 角色等级
        /// </summary>
        ECurrLevel = 2,
        /// <summary>
        /// 当前场景
        /// </summary>
        ECurrScene = 3,
        /// <summary>
        /// GUI的显示状态
        /// </summary>
        EShowGUI = 4,
        /// <summary>
        /// 副本的状态
        /// </summary>
        ESceneState = 5,
        /// <summary>
        /// 复活次数
        /// </summary>
        EReliveTime = 6,
        /// <summary>
        /// 开启时装
        /// </summary>
        EFashionStatus = 7,
        ESceneApp = 8,
        /// <summary>
        /// 获得到什么东西后
        /// </summary>
        EHadProp = 9,
        /// <summary>
        /// 当血量低于特定血量时触发
        /// </summary>
        EPlayerHp = 10,

        EPackage=11,//背包剩余数量

        ESkillPoint=12,//已使用技能点

        ESkillCount=13,//已学习技能数量
        /// <summary>
        /// 副本退出方式1为任意方式，2为正常方式，3为传送门
        /// </summary>
        EBackToTownType = 14,
        /// <summary>
        /// 判断是否触发过某指引
        /// </summary>
        EGuideStatus = 15,
    }
}

/// <summary>
/// Filled by ComputeTrigger; Fir_parm stays raw text and is parsed as a GUI id only when Type is
/// EOpenGUI.
/// </summary>
public class MyGuideTrigger
{
    /// <summary>
	/// 触发的类型
	/// </summary>
	public MyGuide.ETrigger Type;
	/// <summary>
	/// 第一个参数
	/// </summary>
	public string Fir_parm;
    
}
