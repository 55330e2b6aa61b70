/*
 * Runs scripted tutorial guides: it loads guide definitions and saved play counts once, starts a
 * guide when a game event matches its trigger, and walks the guide's steps in order while the game
 * is paused. TriggerGuide and DoGuide pick a guide and call InitToStroyMode, which raises
 * Control.Pause and enters DisplayStroy. Each step's Start result goes through DoGuideEvent, which
 * either advances through FinishCurrSubStep or ends the guide through ExitStroyMode. Steps that
 * wait on the UI resume through CheckUiClose. The running flag, the guide table and the finish
 * callback are static and shared by every instance, while the current guide and step index belong
 * to the instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class MyGuideManager
{
    /// <summary>
    /// 完成引导回调
    /// </summary>
    public delegate void FinishGuide();

    /// <summary>
    /// 触发商店引导
    /// </summary>
    private const int TOUCH_STORE_GUIDE = 5;
    /// <summary>
    /// 数据是否加载
    /// </summary>
    public static bool hadLoadAllGuideData = false;
   
    
    /// <summary>
    /// 当前步骤信息
    /// </summary>
    private BaseGuideStep currStep;
    /// <summary>
    /// 当前步骤是否触发UI界面的变化，如OpenGui,
    /// </summary>
    private bool currStepTrigerUiEvent = false;
    /// <summary>
    /// 当前引导子步骤事件
    /// </summary>
    private GuideEvent currGuideEvent;
    /// <summary>
    /// Working copy of the running guide's steps, rebuilt by DoGuide(MyGuide) and cleared by
    /// ExitStroyMode; because it is a separate list, clearing it leaves the guide's own AllSteps
    /// intact for the next run.
    /// </summary>
    private System.Collections.Generic.List<BaseGuideStep> currAllSteps;

    
    /// <summary>
    /// 故事中
    /// </summary>
    static bool isDoingStroy = false;
    /// <summary>
    /// 操作stroy的步骤数
    /// </summary>
    private int iStroyIndex;

    /// <summary>
    /// 完成引导回调
    /// </summary>
    public static FinishGuide OnFinishGuide;


    /// <summary>
    /// Guide being played, set by DoGuide(MyGuide) and nulled in ExitStroyMode after its play count
    /// is raised, so InitToStroyMode and ExitStroyMode must only run while a guide is active.
    /// </summary>
    private MyGuide currGuide;

    /// <summary>
    /// 当前进行的引导
    /// </summary>
    private int iCurrGuide;
    /// <summary>
    /// 引导信息
    /// </summary>
    private static Dictionary<int, MyGuide> guideInfo = new Dictionary<int, MyGuide>();

    public MyGuideManager()
    {
    }
    /// <summary>
    /// 是否在引导中
    /// </summary>
    public bool IsGuiding
    {
        get
        {
            // Reads the static flag, so every instance reports the same state; it is true from
            // InitToStroyMode until ExitStroyMode or FreeData.
            return isDoingStroy;
        }
    }

    /// <summary>
    /// 释放
    /// </summary>
    public void FreeData()
    {
        // Only the flag is reset; Control.Pause, currGuide and the step list keep whatever values
        // they had.
        isDoingStroy = false;
    }

    /// <summary>
    /// 保存引导状态
    /// </summary>
    public static void SaveGuideState()
    {
        // Nothing is written when no guides are loaded, so a previously saved value under
        // RecordId.GUIDE_STATE stays as it was.
        if(guideInfo == null||guideInfo.Count<1)
            return;
        string state = string.Empty;
        foreach(KeyValuePair<int,MyGuide> pair in guideInfo)
        {
            // Guides never played are left out; LoadGuideDataFromDat treats a missing entry as
            // zero plays.
            if(pair.Value.iCurrTime ==0 )
                continue;
            if(state!=string.Empty)
            {
                state += "|";
            }

            // Entries are "id,count" joined by "|": guides 1 and 3 played once and twice give
            // "1,1|3,2", the form LoadGuideDataFromDat splits back apart.
            state+=string.Format("{0},{1}",pair.Key,pair.Value.iCurrTime);
            
        }
        PlayerPrefs.SetString(RecordId.GUIDE_STATE, state);
    }

    /// <summary>
    /// 触发引导
    /// </summary>
    /// <param name="trigger"></param>
    /// <param name="parm"></param>
    /// <param name="finish"></param>
    public bool TriggerGuide(MyGuide.ETrigger trigger, string parm, FinishGuide finish = null)
    {
        // Only one guide can run at a time, and nothing triggers while Config.EnableGuide is off.
        if(isDoingStroy ||!Config.EnableGuide)
        {
            return false;
        }
        
        if(guideInfo != null)
        {
            foreach(MyGuide guide in guideInfo.Values)
            {
                if(guide.Trigger == null)
                    continue;
                if(guide.Trigger.Type !=  trigger)
                    continue;
				// Parameter matching per trigger type: scene entry and player death accept a
				// configured "-1" as matching any parameter; prop pickups compare exactly for
				// parameters under two characters and otherwise accept any configured string
				// containing the parameter; every other type needs an exact match.
				switch(trigger)
				{
					case MyGuide.ETrigger.EEnterScene:
					case MyGuide.ETrigger.EPlayerDie:
						if( guide.Trigger.Fir_parm != "-1" && guide.Trigger.Fir_parm != parm)
							continue;
						break;
					case MyGuide.ETrigger.EGetProps:
					// Example: parm "12" matches a configured "12,15" by substring, while parm "1"
					// only matches a configured "1".
					if(parm.Length<2)
					{
						if(guide.Trigger.Fir_parm != parm)
							continue;
					}
					else if(!guide.Trigger.Fir_parm.Contains(parm ))
						continue;
					break;
					default:
						if(guide.Trigger.Fir_parm != parm)
							continue;
						break;
				}
                
                
                // The caller's callback is installed before DoGuide so ExitStroyMode fires it for
                // this guide; if the guide refuses to start, the previous callback is restored and
                // the next candidate is tried.
                FinishGuide prevFinish = OnFinishGuide;
                OnFinishGuide = finish; 
                if(DoGuide(guide))
                {
                    // The first matching guide, in dictionary order, that DoGuide accepts is the
                    // one that runs; later matches are not tried.
                    return true;
                }
                OnFinishGuide = prevFinish;
            }
			
        }
        return false;
    }

    /// <summary>
    /// 读取所有引导信息
    /// </summary>
    public void LoadGuideDataFromDat(bool sameday)
    {
        // Loading happens once per process, because the flag is static and is set even when
        // reading the data file throws.
        if (hadLoadAllGuideData)
            return;

        //读取引导已经完成信息
        Dictionary<int,int> record = new Dictionary<int, int>();
        //读档状态才读取
        if (Control.isHadRecord)
        {
            // Saved play counts in the "id,count|id,count" form written by SaveGuideState;
            // int.Parse and Dictionary.Add here sit outside the try below, so a non-numeric entry
            // or a repeated ID throws out of this method.
            string state = PlayerPrefs.GetString(RecordId.GUIDE_STATE);
            if (state != null && state != string.Empty)
            {
                string[] allSate = state.Split('|');
                if (allSate != null)
                {
                    for (int i = 0; i < allSate.Length; i++)
                    {
                        string[] one = allSate[i].Split(',');
                        if (one == null || one.Length < 2)
                            continue;
                        int id = int.Parse(one[0]);
                        int currTime = int.Parse(one[1]);
                        record.Add(id, currTime);
                    }

                }
            }

        }
        
        FileIO file = new FileIO("ti_yindao.dat", true);
        if (file.CheckFile())
        {
            try
            {
                // The table is replaced only when the data file exists; on an exception the guides
                // read so far stay and the remaining records are not read.
                guideInfo = new Dictionary<int, MyGuide>();
                // Record layout: a short count, then per guide an int ID, step, trigger and
                // condition strings, a counter-flag byte and a short maximum play count.
                int count = (int)file.GetShort();
				Debuger.LogWarning("ti_yindao count =  "+count);
                for (int i = 0; i < count; i++)
                {
                    MyGuide gu = new MyGuide();
                    gu.iGuideId = file.GetInt();
                    gu.ComputeSteps(file.GetString(), string.Format(S._("引导:{0}"), gu.iGuideId.ToString()));
                    gu.ComputeTrigger(file.GetString());
                    gu.ComputeConditions(file.GetString());
                    gu.iCounterFlag = file.GetByte();
                    gu.iMaxTime = file.GetShort();
                    gu.iCurrTime = 0;
                    if (record.ContainsKey(gu.iGuideId))
                    {
                        // With counter flag 1 the saved count is restored only when sameday is
                        // true; otherwise the count is always restored. Example: flag 1, saved
                        // count 1, iMaxTime 1 and sameday false give iCurrTime 0, so the guide can
                        // play again.
                        if (gu.iCounterFlag != 1 || sameday)
                        {
                            gu.iCurrTime = record[gu.iGuideId];
                        }
                    }

                    // A repeated ID in the file replaces the earlier record.
                    if (guideInfo.ContainsKey(gu.iGuideId))
                    {
                        guideInfo[gu.iGuideId] = gu;
                    }
                    else
                    {
                        guideInfo.Add(gu.iGuideId, gu);
                    }
                }

            }
            catch (Exception e)
            {
                Debuger.Log(e.ToString());
            }

            file.Close();
        }
        else
        {
            //默认引导 欢迎剧情
            MyGuide gu1 = new MyGuide();
            // Without the data file, two built-in guides are added to the existing table, each
            // allowed to play once.
            gu1.iGuideId = 1;
            gu1.ComputeSteps("1@124", string.Format(S._("引导:{0}"), gu1.iGuideId.ToString()));
            gu1.ComputeTrigger("1,-1");
            gu1.ComputeConditions(string.Empty);
            gu1.iCounterFlag = 1;
            gu1.iMaxTime = 1;
            gu1.iCurrTime = 0;
            guideInfo.Add(gu1.iGuideId, gu1);

            MyGuide gu2 = new MyGuide();
            gu2.iGuideId = 2;
            gu2.ComputeSteps(S._("1@123#'第一次进入'#2,2,20,20#169,209,100,100#30,60,40,40#0"), string.Format(S._("引导:{0}"), gu1.iGuideId.ToString()));
            gu2.ComputeTrigger("2,116");
            gu2.ComputeConditions(string.Empty);
            gu2.iCounterFlag = 1;
            gu2.iMaxTime = 1;
            gu2.iCurrTime = 0;
            guideInfo.Add(gu2.iGuideId, gu2);
               
        }

        hadLoadAllGuideData = true;
    }




    /// <summary>
    /// 根据引导Id
    /// </summary>
    /// <param name="guide"></param>
    public bool DoGuide(int guide)
    {
        // This overload checks Config.EnableGuide; the MyGuide overload checks neither that nor
        // whether a guide is already running.
        if(!Config.EnableGuide)
            return false;
        if (guideInfo.ContainsKey(guide))
        {
            return DoGuide(guideInfo[guide]);
        }
        return false;
    }
    /// <summary>
    /// 执行引导
    /// </summary>
    /// <param name="guide"></param>
    public bool DoGuide(MyGuide guide)
    {
        // An iMaxTime of -1 means no play limit; otherwise a guide with iMaxTime 1 and iCurrTime 1
        // is refused.
        if(guide.iMaxTime !=-1 &&guide.iMaxTime <= guide.iCurrTime)
            return false;

        if (!guide.MeetTheConditions())
            return false;

        currGuide = guide;
        // A fresh list holds copies of the step references, so ExitStroyMode's Clear does not
        // empty currGuide.AllSteps.
        currAllSteps = new List<BaseGuideStep>();
        if(currGuide.AllSteps != null)
        {
            foreach(BaseGuideStep step in currGuide.AllSteps)
            {
                currAllSteps.Add(step);
            }
        }
        InitToStroyMode();
        return true;
    }

    /// <summary>
    /// 检查ui关闭
    /// </summary>
    public void CheckUiClose(int gui)
    {
        // Only an OpenUIGuideStep waits on a UI closing; the event it returns is dispatched in the
        // same way as a step's start result.
        if(!isDoingStroy ||currStep ==null)
            return;
        {
            if (currStep is OpenUIGuideStep)
            {
                currGuideEvent = ((OpenUIGuideStep)currStep).CheckUiClose(gui);
                DoGuideEvent();
            }
        }

    }

    /// <summary>
    /// 检查引导状态
    /// </summary>
    /// <param name="status">0 没进行引导，1进行中</param> 
    public bool CheckGuideStatus(int id, int status)
    {
        // Unknown IDs report true for both statuses. For a known guide, status 1 asks whether it
        // has been played at least once, and any other status asks whether it has never been
        // played.
        if(!guideInfo.ContainsKey(id))
            return true;

        if(status== 1)
        {
            return guideInfo[id].iCurrTime >0;
        }
        return guideInfo[id].iCurrTime < 1;
    }

    /// <summary>
    /// 初始化剧情模式
    /// </summary>
    void InitToStroyMode()
    {
        Debuger.LogError(" -----------InitToStroyMode----------  "+currGuide.iGuideId);
        if(currGuide.iGuideId == TOUCH_STORE_GUIDE)
            Control.mainGUI.HideMissionInfo();
        Statistics.OnMission(1, string.Format("引导:{0}",currGuide.iGuideId), string.Empty);
        // The flag is set before DisplayStroy so steps that finish at once see a running guide;
        // Control.Pause is raised once here and lowered once in ExitStroyMode.
        isDoingStroy = true;
        iStroyIndex = 0;
        Control.Pause++;
        DisplayStroy();
    }

    /// <summary>
    /// 停止剧情模式
    /// </summary>
    public void ExitStroyMode()
    {
        // The ID is kept before currGuide is cleared, because the chapter check and the follow-up
        // trigger below need it.
        int flag = currGuide.iGuideId;
        Statistics.OnMission(2, string.Format("引导:{0}",currGuide.iGuideId), string.Empty);
        isDoingStroy = false;
        currAllSteps.Clear();
        // The raised play count is what SaveGuideState persists and what DoGuide(MyGuide) compares
        // with iMaxTime.
        currGuide.iCurrTime++;
        currGuide = null;
        if (OnFinishGuide != null)
        {
            OnFinishGuide();
            // The callback is cleared after one call, so it never fires for a later guide.
            OnFinishGuide = null;
        }
        Debuger.Log("============完成引导");
        Control.Pause--;

        ChapterManager.CheckGuideLayerDetails(flag);
        // Runs after isDoingStroy is false, so a guide triggered by EFinishGuide with this ID can
        // start at once and chain on.
        TriggerGuide(MyGuide.ETrigger.EFinishGuide, flag.ToString());
    }


  

    /// <summary>
    /// 触发引导
    /// </summary>
    public void DoGuideEvent()
    {
        // Events other than EFinish and EExit do nothing, and the step stays current until
        // CheckUiClose or a direct FinishCurrSubStep call moves on.
        switch (currGuideEvent)
        {
            case GuideEvent.EFinish:
                FinishCurrSubStep();
                break;
            case GuideEvent.EExit:
                ExitStroyMode();
                break;
        }
    }

    /// <summary>
    /// 展示剧情步骤
    /// </summary>
    void DisplayStroy()
    {
        // Null entries are skipped; the first non-null step at or after iStroyIndex is started and
        // the loop returns, while running past the last step ends the guide.
        while (currAllSteps.Count > iStroyIndex)
        {
            currStep = currAllSteps[iStroyIndex];
            if (currStep == null)
            {
                iStroyIndex++;
            }
            else
            {
                // DoStep can come back here through DoGuideEvent and FinishCurrSubStep, so a chain
                // of steps that finish at once runs within this one call.
                DoStep(currStep);
                return;
            }
        }
        ExitStroyMode();
    }

    void DoStep(BaseGuideStep step)
    {
        if (step == null)
            return;
        // The step's Start result is stored so DoGuideEvent can act on it.
        currGuideEvent = step.Start(currGuide);
        DoGuideEvent();
    }


    public void FinishCurrSubStep()
    {
        // Needs currStep to be set; the step is marked done and the index advanced before
        // DisplayStroy picks the next one.
        currStep.isFinish = true;
        iStroyIndex++;
        DisplayStroy();
    }
}
