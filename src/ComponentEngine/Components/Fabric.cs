/*
 * Tracks one unit's single current action and any number of concurrent affairs by logical frame
 * number, and reports every start, interruption and end through the six callbacks given to the
 * constructor. The two state queries and the two Attach methods first call Advance, which ends
 * whatever has reached its expected frame within the tolerance window, so what they read reflects
 * the frame passed in. An affair's metainfo is a mask of action categories it forbids:
 * AttachAction refuses an action whose category bits overlap the active affairs' mask, and
 * AttachAffair interrupts the current action when they overlap. DomeActionCallBack forwards these
 * callbacks to the action or affair objects and freezes the unit's animation while an affair
 * forbids STATE_ANIMATION.
 */
using System.Collections.Generic;

namespace ComponentEngine
{
	public delegate void AffairStartedCallback(uint frameno, AffairBase affair);
	public delegate void AffairSqueezedCallback(uint frameno, AffairBase affair);
	public delegate void AffairFinishedCallback(uint frameno, AffairBase affair);
	public delegate void ActionStartedCallback(uint frameno, ActionBase action);
	public delegate void ActionSqueezedCallback(uint frameno, ActionBase action);
	public delegate void ActionFinishedCallback(uint frameno, ActionBase action);

	// 技能动作的触发方式: 普通(接着上一个动作播放) / 点击(再次出招才播放, 连击的一段)
	public enum EnumTriggerMode
	{
		TM_NORMAL = 0,
		TM_CLICK = 1,
	}

	// 单位的动作(同一时刻一个: 移动, 待机...)与事务(冰冻, 定身, 沉默..., 可同时多个), 按逻辑帧号运行.
	// 动作的 metainfo 是它的类别位, 事务的 metainfo 是它禁止的类别位.
	public class Fabric
	{
		/// <summary>
		/// Category bits are distinct powers of two so they can be OR-ed into masks; for example,
		/// an affair with metainfo 3 forbids both move and attack.
		/// </summary>
		public const uint STATE_MOVE = 1;
		public const uint STATE_ATTACK = 2;
		public const uint STATE_STANDBY = 4;
		public const uint STATE_ANIMATION = 8;

		/// <summary>
		/// A positive respect_group makes a new affair of the same group be refused while one
		/// exists; a positive squeeze_group makes a new affair remove existing ones of that group.
		/// Zero or negative disables either rule.
		/// </summary>
		private class AffairEntry
		{
			public AffairBase affair;
			public uint metainfo;
			public int respect_group;
			public int squeeze_group;
		}

		private AffairStartedCallback affairStarted;
		private AffairSqueezedCallback affairSqueezed;
		private AffairFinishedCallback affairFinished;
		private ActionStartedCallback actionStarted;
		private ActionSqueezedCallback actionSqueezed;
		private ActionFinishedCallback actionFinished;

		private uint iFrameInterval;	// 逻辑帧间隔(毫秒)
		private uint iTolerance;		// 剩余不足这么多毫秒即算结束

		private ActionBase currAction;
		/// <summary>
		/// Category bits of currAction; they are only read as the action state while currAction is
		/// not null.
		/// </summary>
		private uint currActionMeta;
		private List<AffairEntry> affairs = new List<AffairEntry>();

		public Fabric(AffairStartedCallback affair_started, AffairSqueezedCallback affair_squeezed, AffairFinishedCallback affair_finished,
			ActionStartedCallback action_started, ActionSqueezedCallback action_squeezed, ActionFinishedCallback action_finished,
			uint frame_interval, uint tolerance)
		{
			affairStarted = affair_started;
			affairSqueezed = affair_squeezed;
			affairFinished = affair_finished;
			actionStarted = action_started;
			actionSqueezed = action_squeezed;
			actionFinished = action_finished;
			iFrameInterval = frame_interval;
			iTolerance = tolerance;
		}

		/// <summary>
		/// uint.MaxValue means no timed end. Otherwise the remaining frames times the interval are
		/// compared with the tolerance. The cast to long makes frames already passed give a
		/// negative value, which counts as expired, instead of wrapping around. Example: interval
		/// 66, tolerance 50, expected 101: at frame 100, 1*66=66 &gt; 50 so it runs on; at frame
		/// 101, 0 &lt;= 50 so it has expired.
		/// </summary>
		private bool IsExpired(uint expected_frameno, uint frameno)
		{
			if (expected_frameno == uint.MaxValue)
			{
				return false;
			}
			return ((long)expected_frameno - frameno) * iFrameInterval <= iTolerance;
		}

		// 到 frameno 为止到期的动作与事务结束
		private void Advance(uint frameno)
		{
			if (currAction != null && IsExpired(currAction.iExpectedFrameno, frameno))
			{
				ActionBase action = currAction;
				// currAction is cleared before the callback so the callback sees no current action
				// and may attach a new one.
				currAction = null;
				actionFinished(frameno, action);
			}
			// Walking backwards keeps RemoveAt from shifting entries not yet visited. The Count
			// check keeps the index valid if a callback has shrunk the list meanwhile.
			for (int i = affairs.Count - 1; i >= 0; i--)
			{
				if (i < affairs.Count && IsExpired(affairs[i].affair.iExpectedFrameno, frameno))
				{
					AffairBase affair = affairs[i].affair;
					affairs.RemoveAt(i);
					affairFinished(frameno, affair);
				}
			}
		}

		// 当前动作的类别位, 没有动作为 0
		public uint GetActionState(uint frameno)
		{
			Advance(frameno);
			return currAction != null ? currActionMeta : 0u;
		}

		// 生效中的事务所禁止的类别位
		public uint GetAffairState(uint frameno)
		{
			Advance(frameno);
			uint state = 0;
			foreach (AffairEntry entry in affairs)
			{
				// An affair whose begin frame is still ahead is stored but does not forbid
				// anything yet.
				if (entry.affair.iBeginFrameno <= frameno)
				{
					state |= entry.metainfo;
				}
			}
			return state;
		}

		/// <summary>
		/// Refused when the active affairs forbid the category, when the expected end already falls
		/// within tolerance, or when the action cannot start. Any current action is squeezed first,
		/// so the old action gets actionSqueezed before the new one gets actionStarted.
		/// </summary>
		public bool AttachAction(uint now_frameno, uint begin_frameno, uint expected_frameno, uint metainfo, ActionBase action)
		{
			if ((GetAffairState(now_frameno) & metainfo) != 0 || IsExpired(expected_frameno, now_frameno) || !action.CanStart())
			{
				return false;
			}
			SqueezeCurrent(now_frameno);
			currAction = action;
			currActionMeta = metainfo;
			actionStarted(now_frameno, action);
			return true;
		}

		/// <summary>
		/// Steps run in order: expire old entries, reject an already expired affair, reject on a
		/// respect-group clash, squeeze same squeeze-group entries, add, interrupt a forbidden
		/// current action, then report the start. A rejected call changes nothing beyond the expiry
		/// done by Advance.
		/// </summary>
		public bool AttachAffair(uint now_frameno, uint begin_frameno, uint expected_frameno, uint metainfo, int respect_group, int squeeze_group, AffairBase affair)
		{
			Advance(now_frameno);
			if (IsExpired(expected_frameno, now_frameno))
			{
				return false;
			}
			if (respect_group > 0 && affairs.Exists(e => e.respect_group == respect_group))
			{
				return false;
			}
			if (squeeze_group > 0)
			{
				// FindAll returns a separate list, so removing from affairs inside this loop is
				// allowed.
				foreach (AffairEntry entry in affairs.FindAll(e => e.squeeze_group == squeeze_group))
				{
					affairs.Remove(entry);
					affairSqueezed(now_frameno, entry.affair);
				}
			}
			AffairEntry added = new AffairEntry();
			added.affair = affair;
			added.metainfo = metainfo;
			added.respect_group = respect_group;
			added.squeeze_group = squeeze_group;
			affairs.Add(added);
			// 被禁止的当前动作中断
			if ((currActionMeta & metainfo) != 0)
			{
				SqueezeCurrent(now_frameno);
			}
			affairStarted(now_frameno, affair);
			return true;
		}

		public bool SqueezeAction(uint now_frameno, uint begin_frameno, ActionBase action)
		{
			return EndAction(now_frameno, begin_frameno, action, true);
		}

		public bool FinishAction(uint now_frameno, uint begin_frameno, ActionBase action)
		{
			return EndAction(now_frameno, begin_frameno, action, false);
		}

		public bool SqueezeAffair(uint now_frameno, uint begin_frameno, AffairBase affair)
		{
			return EndAffair(now_frameno, begin_frameno, affair, true);
		}

		public bool FinishAffair(uint now_frameno, uint begin_frameno, AffairBase affair)
		{
			return EndAffair(now_frameno, begin_frameno, affair, false);
		}

		/// <summary>
		/// Matches only the current action whose iBeginFrameno equals begin_frameno, so a late
		/// request meant for an earlier run of the same object is ignored and returns false.
		/// </summary>
		private bool EndAction(uint now_frameno, uint begin_frameno, ActionBase action, bool squeeze)
		{
			if (currAction == null || currAction != action || action.iBeginFrameno != begin_frameno)
			{
				return false;
			}
			currAction = null;
			if (squeeze)
			{
				actionSqueezed(now_frameno, action);
			}
			else
			{
				actionFinished(now_frameno, action);
			}
			return true;
		}

		private bool EndAffair(uint now_frameno, uint begin_frameno, AffairBase affair, bool squeeze)
		{
			// An affair is matched by both reference and begin frame, for the same reason as in
			// EndAction.
			AffairEntry entry = affairs.Find(e => e.affair == affair && e.affair.iBeginFrameno == begin_frameno);
			if (entry == null)
			{
				return false;
			}
			affairs.Remove(entry);
			if (squeeze)
			{
				affairSqueezed(now_frameno, affair);
			}
			else
			{
				affairFinished(now_frameno, affair);
			}
			return true;
		}

		/// <summary>
		/// Reuses the action's own begin frame so the match in EndAction always succeeds for the
		/// current action.
		/// </summary>
		private void SqueezeCurrent(uint now_frameno)
		{
			if (currAction != null)
			{
				EndAction(now_frameno, currAction.iBeginFrameno, currAction, true);
			}
		}

		// 清空: 当前动作与所有事务都中断
		public void Clear()
		{
			uint frameno = (uint)DomeSceneCore.Instance.iCurrSelfFrameNumber;
			SqueezeCurrent(frameno);
			// The list is swapped out before the callbacks run, so state read inside them already
			// sees no affairs, and an affair attached from a callback is kept.
			List<AffairEntry> old_affairs = affairs;
			affairs = new List<AffairEntry>();
			foreach (AffairEntry entry in old_affairs)
			{
				affairSqueezed(frameno, entry.affair);
			}
		}
	}

	// 把 Fabric 的回调交给动作/事务自己
	public class DomeActionCallBack
	{
		private DomeUnitCore unit;
		private DomeSceneCore scene;

		public DomeActionCallBack(DomeUnitCore unit, DomeSceneCore scene)
		{
			this.unit = unit;
			this.scene = scene;
		}

		private DomeSceneCore Scene
		{
			// Falls back to the scene singleton when the callback was built with no scene.
			get { return scene != null ? scene : DomeSceneCore.Instance; }
		}

		public void AffairStarted(uint frameno, AffairBase affair)
		{
			// Any affair starting puts the unit into battle.
			unit.IsInBattle = true;
			affair.Started(Scene);
			ApplyAffairs(frameno);
		}

		public void AffairSqueezed(uint frameno, AffairBase affair)
		{
			ApplyAffairs(frameno);
		}

		public void AffairFinished(uint frameno, AffairBase affair)
		{
			ApplyAffairs(frameno);
		}

		// 冰冻时动画停住, 解除后继续
		private void ApplyAffairs(uint frameno)
		{
			if (unit.Action)
			{
				// Runs after every affair change, so the animation unfreezes once no remaining
				// affair forbids STATE_ANIMATION.
				unit.Action.SetFrozen((unit.GetAffairState((int)frameno) & Fabric.STATE_ANIMATION) != 0);
			}
		}

		public void ActionStarted(uint frameno, ActionBase action)
		{
			action.Started(Scene);
		}

		public void ActionSqueezed(uint frameno, ActionBase action)
		{
			action.Squeezed(Scene);
		}

		public void ActionFinished(uint frameno, ActionBase action)
		{
			action.Finished(Scene);
		}
	}

	public abstract class ActionBase
	{
		public int iRefid;
		public DomeUnitCore actor;
		public uint iBeginFrameno;
		/// <summary>
		/// uint.MaxValue means the action has no timed end and only ends when finished, squeezed or
		/// replaced.
		/// </summary>
		public uint iExpectedFrameno = uint.MaxValue;
		public uint metainfo = Fabric.STATE_MOVE;

		public virtual bool CanStart()
		{
			// A missing or dead actor cannot start an action.
			return actor != null && !actor.IsDead;
		}

		public virtual void Started(DomeSceneCore scene)
		{
		}

		// 被下一个动作或事务打断
		public virtual void Squeezed(DomeSceneCore scene)
		{
			if (actor.Position)
			{
				// Stop(this) only halts movement that this action is driving, so squeezing an
				// action does not cancel a newer move.
				actor.Position.Stop(this);
			}
		}

		public virtual void Finished(DomeSceneCore scene)
		{
			if (actor.Position)
			{
				actor.Position.Stop(this);
			}
			if (actor.Action)
			{
				// Unlike Squeezed, a normal finish also returns the unit to its idle animation.
				actor.Action.PlayIdle(false);
			}
		}
	}

	public abstract class AffairBase
	{
		public int iRefid;
		public DomeUnitCore actor;
		public uint iBeginFrameno;
		public uint iExpectedFrameno = uint.MaxValue;
		public uint metainfo;

		public void Started(DomeSceneCore scene)
		{
			// 禁止出招的事务打断正在放的技能
			if ((metainfo & Fabric.STATE_ATTACK) != 0 && actor.AttackQueue)
			{
				actor.AttackQueue.Clear();
			}
		}
	}
}
