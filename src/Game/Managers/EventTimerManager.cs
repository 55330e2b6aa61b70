/*
 * EventTimer subclasses get OnStart when added and OnEnd when their time runs out or the manager
 * clears them. Update advances every timer by the frame time, undoing time scaling for real-time
 * timers, and removes a timer before calling its OnEnd.
 */
using System.Collections.Generic;
using UnityEngine;

// 定时事件: fTime秒后触发, isRealTime为真时不受时间缩放影响
public abstract class EventTimer
{
	public float fTime;
	public bool isRealTime;
	public float fPassTime;

	public EventTimer(float time, bool realTime)
	{
		fTime = time;
		isRealTime = realTime;
	}

	public virtual void OnStart()
	{
	}

	// finish为假时是被清除的
	public abstract void OnEnd(bool finish);
}

// 游戏异步事件管理器
public class EventTimerManager : MonoBehaviour
{
	private List<EventTimer> timers = new List<EventTimer>();

	public void Add(EventTimer timer)
	{
		timers.Add(timer);
		timer.OnStart();
	}

	public void Clear()
	{
		// The list is copied and emptied first, so timers added from inside OnEnd(false) survive
		// the clear.
		List<EventTimer> list = new List<EventTimer>(timers);
		timers.Clear();
		foreach(EventTimer timer in list)
			timer.OnEnd(false);
	}

	void Update()
	{
		for(int i = timers.Count - 1; i >= 0; i--)
		{
			EventTimer timer = timers[i];
			// Example: at timeScale 0.3 a scaled delta of 0.006 counts as 0.02 for a real-time
			// timer; at timeScale 0 the delta itself is 0, so nothing advances.
			timer.fPassTime += timer.isRealTime && Time.timeScale > 0 ? Time.deltaTime / Time.timeScale : Time.deltaTime;
			if(timer.fPassTime >= timer.fTime)
			{
				// Removal precedes OnEnd and the loop runs backwards, so a timer added in OnEnd
				// lands past index i and first advances next frame.
				timers.RemoveAt(i);
				timer.OnEnd(true);
			}
		}
	}
}

// 玩家死亡后延迟打开复活界面
public class OpenReliveGUITimer : EventTimer
{
	private bool isInBattle;

	public OpenReliveGUITimer(float time, bool realTime, bool inBattle) : base(time, realTime)
	{
		isInBattle = inBattle;
	}

	public override void OnEnd(bool finish)
	{
		if(finish)
			Control.guiManager.OpenGUI(new ReliveGUI(isInBattle));
	}
}

// 副本慢动作,通关时结束后播放通关音效
public class FubenSlowMotionTimer : EventTimer
{
	private const float SLOW_SCALE = 0.3f;
	private bool isFinishFuben;

	public FubenSlowMotionTimer(bool finish, float time, bool realTime) : base(time, realTime)
	{
		isFinishFuben = finish;
	}

	public override void OnStart()
	{
		MySceneManager.isSlowMotion = true;
		MySceneManager.fSlowMotionStartTime = Time.time;
		Time.timeScale = SLOW_SCALE;
	}

	public override void OnEnd(bool finish)
	{
		// Normal speed is restored even when cleared, so a cleared timer never leaves the game
		// slowed; the clearance sound plays only on natural expiry.
		Time.timeScale = 1f;
		MySceneManager.isSlowMotion = false;
		if(finish && isFinishFuben)
			Control.audioManager.PlaySound(CommonSound.UI_CLEARANCE);
	}
}
