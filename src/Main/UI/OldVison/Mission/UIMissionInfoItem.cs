/*
 * Animates a mission list one change at a time. OnMissionCompleted and OnMissionAdd queue
 * MissionCompleted and MissionAdded steps; each Action call runs the current step's update until
 * it returns true, then dequeues and starts the next, so steps never overlap. A completed step
 * slides its row left by its own width over one second, queues any follow-up task, and removes the
 * row; an added step appends a row and scales it from 2 down to its own scale over half a second,
 * then starts a two-second countdown that hides every row and the parent's mission module.
 * RemoveItem keeps each row's Index equal to its position in missionItem and the layout group.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using ComponentEngine;


/// <summary>
/// start runs once when the step is dequeued, then update runs on each Action call until it returns
/// true; per is the elapsed fraction of fDuration since fStartTime, e.g. 0.25 s into a 0.5 s step
/// gives per 0.5.
/// </summary>
public abstract class MissionChange
{
    public Task task;
    public float fDuration;
    public float fStartTime;
    public UIFubenMissionItem item;
    protected float per;
    public abstract bool update(UIMissionInfoItem missionInfoItem);
    public abstract void start(UIMissionInfoItem missionInfoItem);

}

public sealed class MissionAdded : MissionChange
{
    public Vector3 origionScale;
    public Vector3 startScale;

    /// <summary>
    /// Lerps from startScale toward origionScale; at per 0.5 with an original scale of 1 the row is
    /// at 1.5. At per 1 or more the exact scale is set and the close countdown starts.
    /// </summary>
    public override bool update(UIMissionInfoItem missionInfoItem)
    {
        per = (Time.time - fStartTime) / fDuration;
        if (per >= 1f)
        {
            item.Scale = origionScale;
            fStartTime = Time.time;
            missionInfoItem.WaitForClose();
            return true;
        }
        item.Scale = Vector3.Lerp(startScale, origionScale, per);

        return false;
    }

    public override void start(UIMissionInfoItem missionInfoItem)
    {
        // The row is created when the step starts, not when it is queued, so it appears only when
        // its turn comes.
        item = missionInfoItem.AddItem(task);
        item.SetActive(true);
        origionScale = item.Scale;
        fStartTime = Time.time;
        startScale = new Vector3(2.0f, 2.0f, 2.0f);
    }
}


/// <summary>
/// item must be assigned before start, which OnMissionCompleted does when it queues the step.
/// </summary>
public class MissionCompleted : MissionChange
{
    float fOrigionX;
    float fStartX;
    float fEndX;
    public Task newTask;

    public override void start(UIMissionInfoItem missionInfoItem)
    {
        fStartTime = Time.time;
        fOrigionX = item.PosX;
        fStartX = item.PosX;
        // The row slides left by its own width; e.g. PosX 0 with width 300 ends at -300.
        fEndX = fOrigionX - item.Width;
    }

    public override bool update(UIMissionInfoItem missionInfoItem)
    {
        per = (Time.time - fStartTime) / fDuration;
        if (per >= 1f)
        {
            item.PosX = fEndX;
            fStartTime = Time.time;

            // The follow-up task is queued behind any steps already waiting, so its row appears
            // after the completed row is removed.
            if (newTask != null)
            {
                missionInfoItem.OnMissionAdd(newTask);
            }

            // The row is freed and then removed by its Index from both the layout group and
            // missionItem.
            item.Free();
            missionInfoItem.RemoveItem(item);
            return true;
        }
        item.PosX = Mathf.Lerp(fStartX, fEndX, per);

        return false;
    }
}

public class UIMissionInfoItem : UIBaseItem
{
    UILayoutGroup missionLayoutGroup;
    List<UIFubenMissionItem> missionItem;

    UIFubenInfoItem parentItem;

    MissionChange currTask;

    float fWaitToClose = -1f;

    public UIMissionInfoItem(IGUI gui, Transform trans, UIFubenInfoItem fubenItem) :
        base(gui, trans)
    {

        GameTools.GetComponent<Text>(trans, "Txt_renwu").text = S._("任务");
        missionLayoutGroup = GameTools.GetComponent<UILayoutGroup>(trans, "Mission_List");
        missionItem = new List<UIFubenMissionItem>();
        parentItem = fubenItem;
    }
    /// <summary>
    /// Pending animation steps, consumed in order by Action.
    /// </summary>
    Queue<MissionChange> task_queue = new Queue<MissionChange>();
    /// <summary>
    /// Relies on item.Index matching its position; e.g. rows with indexes 0, 1, 2 minus row 1 leave
    /// two rows, and the one that had 2 drops to 1.
    /// </summary>
    public void RemoveItem(UIFubenMissionItem item)
    {
        int iIndex = item.Index;
        missionLayoutGroup.DelItem(iIndex);
        missionItem.RemoveAt(iIndex);
        for (int i = 0; i < missionItem.Count; i++)
        {
            if (missionItem[i].Index > iIndex)
            {
                missionItem[i].Index--;
            }
        }

    }

    public UIFubenMissionItem AddItem(Task task)
    {
        UIFubenMissionItem item = new UIFubenMissionItem(uiLayout, missionLayoutGroup.AddItem().transform,task);
        item.Index = missionItem.Count;
        missionItem.Add(item);
        return item;
    }

    public float PosX
    {
        get { return this.rectTrans.anchoredPosition.x; }
        set
        {
            this.rectTrans.anchoredPosition = new Vector2(value, this.rectTrans.anchoredPosition.y);
        }
    }

    public float Width
    {
        get { return this.rectTrans.rect.width; }
    }

    /// <summary>
    /// Only tasks still in ENotCompleted get rows; each Index is the count before adding, so
    /// indexes run 0, 1, 2 in order.
    /// </summary>
    public void Init(List<Task> list)
    {
        if (list != null)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].State != MissionStatus.ENotCompleted)
                    continue;

                UIFubenMissionItem item = new UIFubenMissionItem(uiLayout, missionLayoutGroup.AddItem().transform,list[i]);
                item.Index = missionItem.Count;
                missionItem.Add(item);
            }
        }
    }

    public void OnMissionCompleted(Task task,Task new_task)
    {
        
        // Only the first row whose task is the same reference is queued; if none matches nothing
        // is queued and new_task is not shown either.
        for (int i = 0; i < missionItem.Count; i++)
        {
            if (missionItem[i].currTask == task)
            {
                task_queue.Enqueue(new MissionCompleted()
                {
                    fDuration = 1f,
                    newTask = new_task,
                    item = missionItem[i]
                });
                break;
            }
        }

       
    }

    public void OnMissionAdd(Task mission)
    {
        task_queue.Enqueue(new MissionAdded()
        {
            fDuration = 0.5f,
            task = mission
        });
    }

    public override void Free()
    {
        if (missionItem.Count > 0)
        {
            for (int i = 0; i < missionItem.Count; i++)
            {
                missionItem[i].Free();
            }
            missionItem.Clear();
        }
        missionLayoutGroup.ClearAllItem();
    }

    public override void Action()
    {
      
        // -1 means no countdown is running; when it reaches zero every row's highlight is turned
        // off and the parent hides the mission module.
        if (fWaitToClose != -1f)
        {
            fWaitToClose -= Time.deltaTime;
            if (fWaitToClose <= 0)
            {
                fWaitToClose = -1f;
                for(int i = 0; i < missionItem.Count;i++)
                {
                    missionItem[i].SetActive(false);
                }
                parentItem.HideMissionModule();
            }
        }
        // Returning while the current step is unfinished keeps steps one at a time; once it
        // finishes, the next step starts in the same call.
        if (currTask != null)
        {
            if (currTask.update(this))
            {
                currTask = null;
            }
            else
            {
                return;
            }
        }
        if (task_queue.Count < 1)
        {
            return;
        }
        currTask = task_queue.Dequeue();
        currTask.start(this);
    }
    /// <summary>
    /// Restarts the countdown used by Action; MissionAdded calls it with the default of 2 seconds.
    /// </summary>
    public void WaitForClose(float time = 2)
    {
        fWaitToClose = time;
    }
}
