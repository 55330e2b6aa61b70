/*
 * Fabric actions and affairs for units. Each action sets up moving, jumping or waiting in Started,
 * working through actor.Position and actor.Action. MoveAction and TravelAction clear the attack
 * queue, and their CanStart refuses them while a skill is playing unless its current action can be
 * skipped. The affair classes only set metainfo to the Fabric state bits they block.
 */
using UnityEngine;

namespace ComponentEngine
{
	// 摇杆走一帧: 朝 goalPos 走, 下一帧没有新的输入就停下
	public class MoveAction : ActionBase
	{
		private FrameMoveSync move;

		public MoveAction(DomeUnitCore unit, FrameMoveSync move)
		{
			actor = unit;
			this.move = move;
		}

		public override bool CanStart()
		{
			// A zero or negative speed refuses the move.
			return base.CanStart() && move.fSpeed > 0 && (!actor.AttackQueue || actor.AttackQueue.CanBreak);
		}

		public override void Started(DomeSceneCore scene)
		{
			if (actor.AttackQueue)
			{
				actor.AttackQueue.Clear();
			}
			// 手动移动, 放弃寻路的路点
			actor.Position.NavPathPoint.Clear();
			actor.Position.MoveTo(move.goalPos, move.fSpeed, this, true);
			actor.Action.PlayMove(0, -1f, false, 1f, false);
		}
	}

	// 瞬移到 goalPos
	public class JumpAction : ActionBase
	{
		private FrameMoveSync move;

		public JumpAction(DomeUnitCore unit, FrameMoveSync move)
		{
			actor = unit;
			this.move = move;
		}

		public override void Started(DomeSceneCore scene)
		{
			actor.Position.Stop(null);
			actor.Position.CurrPosition = move.goalPos;
			actor.TurnToDir(move.dir);
		}
	}

	// 走到 goalPos, 到达后结束 (寻路, AI 追击)
	public class TravelAction : ActionBase
	{
		public float fSpeed;
		public Vector3 goalPos;
		private FrameTravelSync travel;

		public TravelAction(DomeUnitCore unit)
		{
			actor = unit;
		}

		public TravelAction(DomeUnitCore unit, FrameTravelSync travel)
		{
			actor = unit;
			this.travel = travel;
			iBeginFrameno = travel.iBeginFrameo;
			fSpeed = travel.fSpeed;
			goalPos = travel.goalPos;
		}

		// 按距离与速度(单位/秒)算出结束帧 (一帧 0.1 秒), 多留一帧
		public void CheckTravelTime()
		{
			Vector3 diff = goalPos - actor.Position.CurrPosition;
			diff.y = 0;
			float seconds = fSpeed > 0 ? diff.magnitude / fSpeed : 0f;
			// Frames are 0.1 s long, so seconds times 10 is rounded up and one frame added.
			// Travelling 7 units at speed 5 takes 1.4 s, or 14 frames, so the action ends 15
			// frames after the begin frame. A zero speed gives just the one extra frame.
			iExpectedFrameno = iBeginFrameno + (uint)Mathf.CeilToInt(seconds * 10f) + 1u;
			if (travel != null)
			{
				// The sync carries the same end frame as the action.
				travel.iExpectedFameno = iExpectedFrameno;
			}
		}

		public override bool CanStart()
		{
			return base.CanStart() && fSpeed > 0 && (!actor.AttackQueue || actor.AttackQueue.CanBreak);
		}

		public override void Started(DomeSceneCore scene)
		{
			if (actor.AttackQueue)
			{
				actor.AttackQueue.Clear();
			}
			CheckTravelTime();
			bool face_dir = travel != null && travel.needToFace;
			actor.Position.MoveTo(goalPos, fSpeed, this, !face_dir);
			// When needToFace is set, the unit is turned to faceDir once the move has started.
			if (face_dir)
			{
				actor.TurnToDir(travel.faceDir);
			}
			// actionFlag 为 0 的移动不换动画
			if (travel == null || travel.actionFlag != 0)
			{
				actor.Action.PlayMove(0, -1f, false, travel != null ? travel.fAnimationSpeed : 1f, false);
			}
		}
	}

	// 原地待机 iKeepTime 帧
	public class CombatStandbyAction : ActionBase
	{
		public int iKeepTime;

		public CombatStandbyAction()
		{
			metainfo = Fabric.STATE_STANDBY;
		}

		public override void Started(DomeSceneCore scene)
		{
			// Lasts at least one frame, even when iKeepTime is 0 or negative.
			iExpectedFrameno = iBeginFrameno + (uint)Mathf.Max(1, iKeepTime);
			actor.Position.Stop(null);
			actor.Action.PlayIdle(false);
		}
	}

	// 冰冻: 不能动, 不能出招, 动画停住
	public class FreezeAffair : AffairBase
	{
		public FreezeAffair()
		{
			metainfo = Fabric.STATE_MOVE | Fabric.STATE_ATTACK | Fabric.STATE_ANIMATION;
		}
	}

	// 定身: 不能移动
	public class EnchainAffair : AffairBase
	{
		public EnchainAffair()
		{
			metainfo = Fabric.STATE_MOVE;
		}
	}

	// 沉默: 不能出招
	public class SilenceAffair : AffairBase
	{
		public SilenceAffair()
		{
			metainfo = Fabric.STATE_ATTACK;
		}
	}
}
