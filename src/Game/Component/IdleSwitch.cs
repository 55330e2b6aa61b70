/*
 * Cycles a character's idle animations on a legacy Animation component. Init scans the clips, sets
 * the matching idle clips to loop and adds an end-of-clip event calling SwitchNormalIdleClip or
 * SwitchMountIdleClip, passing 0 for the primary idle clip and 1 for the others. The primary clip
 * repeats a random 1 to 4 loops, then a weighted random other idle is cross-faded in. When that
 * one ends, its event plays the primary clip again. The normal and mount sets share one loop
 * counter and threshold.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class IdleSwitch : MonoBehaviour
{
	private const int MAX_IDLE_ONE_TIME = 4;

	private const int MIN_IDLE_ONE_TIME = 1;

	/// <summary>
	/// -1 means no loop count has been rolled yet; the first primary-clip event rolls one.
	/// </summary>
	private int IDLE_ONE_TIME = -1;

	private int iIdleOneIndex;

	private string strNormalIdleOne;

	private string[] strNormalOtherIdle;

	private int[] iNormalOtherIdle;

	private int iNormalMaxValue;

	private string strMountIdleOne;

	private string[] strMountOtherIdle;

	private int[] iMountOtherIdle;

	private int iMountMaxValue;

	private string strNextIdle;

	/// <summary>
	/// When false, both switch handlers return at once and leave the current clip playing.
	/// </summary>
	private bool needSwith = true;

	public bool NeedSwith
	{
		set
		{
			this.needSwith = value;
		}
	}

	private void Awake()
	{
		this.Init(string.Empty);
	}

	/// <summary>
	/// Can be called again, for example with a weapon filter; HasEvent keeps a second handler event
	/// from being stacked on clips that already carry one.
	/// </summary>
	public void Init(string weapon = "")
	{
		Regex regex = new Regex("daiji[0-9]_");
		if (base.GetComponent<Animation>())
		{
			List<string> normalIdles = new List<string>();
			List<string> mountIdles = new List<string>();
			foreach (AnimationState animationState in base.GetComponent<Animation>())
			{
				string name = animationState.name;
				// Drops everything up to and including the second underscore, e.g. "a_b_daiji2"
				// becomes "daiji2". With fewer than two underscores startIndex is -1, so the name
				// is only lowercased.
				int startIndex = name.IndexOf('_', name.IndexOf('_') + 1);
				name = name.Remove(0, startIndex + 1).ToLower();
				// With a weapon, only clips whose trimmed name contains it are kept. Without one,
				// names matching daiji plus a digit and an underscore are skipped.
				if (weapon != string.Empty && weapon != "-1")
				{
					if (!name.Contains(weapon))
					{
						continue;
					}
				}
				else if (regex.IsMatch(name))
				{
					continue;
				}
				if (name.Contains("daiji"))
				{
					if (name.Contains("zhandoudaiji"))
					{
						continue;
					}
					animationState.wrapMode = WrapMode.Loop;
					AnimationEvent animationEvent = new AnimationEvent();
					// The event sits at the clip's end, so with Loop wrapping it fires once per
					// loop.
					animationEvent.time = animationState.length;
					animationEvent.functionName = "SwitchNormalIdleClip";
					if (name.Contains("daiji1"))
					{
						animationEvent.intParameter = 0;
						this.strNormalIdleOne = animationState.name;
					}
					else
					{
						animationEvent.intParameter = 1;
						normalIdles.Add(animationState.name);
					}
					if (!IdleSwitch.HasEvent(animationState.clip, animationEvent.functionName))
					{
						animationState.clip.AddEvent(animationEvent);
					}
				}
				else if (name.Contains("zqzddj"))
				{
					animationState.wrapMode = WrapMode.Loop;
					AnimationEvent animationEvent2 = new AnimationEvent();
					animationEvent2.time = animationState.length;
					animationEvent2.functionName = "SwitchMountIdleClip";
					if (name.Contains("zqzddj1"))
					{
						animationEvent2.intParameter = 0;
						this.strMountIdleOne = animationState.name;
					}
					else
					{
						animationEvent2.intParameter = 1;
						mountIdles.Add(animationState.name);
					}
					if (!IdleSwitch.HasEvent(animationState.clip, animationEvent2.functionName))
					{
						animationState.clip.AddEvent(animationEvent2);
					}
				}
			}
            this.strNormalOtherIdle = normalIdles.ToArray();
            this.strMountOtherIdle = mountIdles.ToArray();
			this.iNormalMaxValue = 0;
			// Weights: the first other idle gets 60 and each further one 20, and the total becomes
			// the roll range. Three others give [60, 20, 20] and a total of 100.
			if (this.strNormalOtherIdle != null && this.strNormalOtherIdle.Length > 0)
			{
				List<int> normalValues = new List<int>();
				normalValues.Add(60);
				this.iNormalMaxValue += 60;
				for (int j = 1; j < this.strNormalOtherIdle.Length; j++)
				{
					normalValues.Add(20);
					this.iNormalMaxValue += 20;
				}
				this.iNormalOtherIdle = normalValues.ToArray();
			}
			this.iMountMaxValue = 0;
			if (this.strMountOtherIdle != null && this.strMountOtherIdle.Length > 0)
			{
				List<int> mountValues = new List<int>();
				mountValues.Add(60);
				this.iMountMaxValue += 60;
				for (int k = 1; k < this.strMountOtherIdle.Length; k++)
				{
					mountValues.Add(20);
					this.iMountMaxValue += 20;
				}
				this.iMountOtherIdle = mountValues.ToArray();
			}
		}
	}

	private void SwitchNormalIdleClip(int type)
	{
		if (!this.needSwith)
		{
			return;
		}
		if (type == 0)
		{
			if (this.IDLE_ONE_TIME == -1)
			{
				this.IDLE_ONE_TIME = UnityEngine.Random.Range(MIN_IDLE_ONE_TIME, MAX_IDLE_ONE_TIME + 1);
			}
			// iIdleOneIndex counts finished primary loops. Reaching the threshold cross-fades to
			// another idle and restarts the count, which the increment below leaves at 1.
			if (this.iIdleOneIndex >= this.IDLE_ONE_TIME)
			{
				this.ComputeNextIdle(this.iNormalMaxValue, this.strNormalOtherIdle, this.iNormalOtherIdle);
				base.GetComponent<Animation>().CrossFade(this.strNextIdle);
				this.iIdleOneIndex = 0;
			}
			this.iIdleOneIndex++;
		}
		else if (this.strNormalIdleOne != null)
		{
			this.IDLE_ONE_TIME = UnityEngine.Random.Range(MIN_IDLE_ONE_TIME, MAX_IDLE_ONE_TIME + 1);
			this.iIdleOneIndex = 0;
			base.GetComponent<Animation>().Play(this.strNormalIdleOne);
		}
	}

	private void SwitchMountIdleClip(int type)
	{
		if (!this.needSwith)
		{
			return;
		}
		if (type == 0)
		{
			if (this.IDLE_ONE_TIME == -1)
			{
				this.IDLE_ONE_TIME = UnityEngine.Random.Range(MIN_IDLE_ONE_TIME, MAX_IDLE_ONE_TIME + 1);
			}
			if (this.iIdleOneIndex >= this.IDLE_ONE_TIME)
			{
				this.ComputeNextIdle(this.iMountMaxValue, this.strMountOtherIdle, this.iMountOtherIdle);
				base.GetComponent<Animation>().CrossFade(this.strNextIdle);
				this.iIdleOneIndex = 0;
			}
			this.iIdleOneIndex++;
		}
		else if (this.strMountIdleOne != null)
		{
			this.IDLE_ONE_TIME = UnityEngine.Random.Range(MIN_IDLE_ONE_TIME, MAX_IDLE_ONE_TIME + 1);
			this.iIdleOneIndex = 0;
			base.GetComponent<Animation>().Play(this.strMountIdleOne);
		}
	}

	/// <summary>
	/// Walks from the last weight down, rolling in [0, left) and stopping when the roll is at most
	/// that weight; otherwise that weight leaves the range. With [60, 20, 20] and 100, index 2 wins
	/// on 21 of 100 rolls, index 1 on 21 of the next 80, and index 0 takes the rest. With no other
	/// idles, strNextIdle keeps its previous value.
	/// </summary>
	private void ComputeNextIdle(int maxValue, string[] otherAction, int[] otherValue)
	{
		if (otherAction != null && otherAction.Length > 0)
		{
			int left = maxValue;
			int index = otherValue.Length - 1;
			while (index > 0)
			{
				int roll = UnityEngine.Random.Range(0, left);
				if (roll <= otherValue[index])
				{
					break;
				}
				left -= otherValue[index];
				index--;
			}
			this.strNextIdle = otherAction[index];
		}
	}

	private static bool HasEvent(AnimationClip clip, string functionName)
	{
		foreach (AnimationEvent existing in clip.events)
		{
			if (existing.functionName == functionName)
			{
				return true;
			}
		}
		return false;
	}
}
