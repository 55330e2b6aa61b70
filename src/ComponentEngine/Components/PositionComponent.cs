using System.Collections.Generic;
using UnityEngine;

namespace ComponentEngine
{
	// 单位的位置: 由移动类动作驱动, 以速度(单位/秒)走向目标点, 到达后结束该动作, 再走寻路剩下的路点
	public sealed class PositionComponent : DomeComponent, DomeInterface, DomeSceneUpdateEvent
	{
		public delegate void OnFinishMoveToGoalDelegate(DomeUnitCore unit, Vector3 goal);

		public OnFinishMoveToGoalDelegate OnFinishMoveToGoal;

		private DomeUnitCore unit;
		private Transform trans;
		private CharacterController controller;
		private Queue<Vector3> navPathPoint = new Queue<Vector3>();

		private ActionBase moveAction;		// 正在驱动移动的动作
		private Vector3 goalPos;
		private float fSpeed;
		private bool faceMove;
		private float fBaseSpeed;			// 单位本身的移动速度(单位/秒)

		public override void Activated()
		{
			unit = (DomeUnitCore)Entity;
			SetController(unit.BaseGameObject);
			DomeComponentMeta.RegistryObject(this);
		}

		public override void Deactivated()
		{
			DomeComponentMeta.UnRegistryObject(this);
		}

		// 被移动的物体: 本体, 或骑乘时的坐骑
		public void SetController(GameObject model)
		{
			trans = model.transform;
			// A model with no controller of its own falls back to the unit's controller.
			controller = model.GetComponentInChildren<CharacterController>();
			if (controller == null)
			{
				controller = unit.Controller;
			}
		}

		public Transform Transform
		{
			get { return trans; }
		}

		public Vector3 CurrPosition
		{
			get { return trans.position; }
			set { trans.position = value; }
		}

		public Vector3 Forward
		{
			set { unit.TurnToDir(value); }
		}

		public Queue<Vector3> NavPathPoint
		{
			get { return navPathPoint; }
		}

		public float SqrDisWithLocalPlayer
		{
			get
			{
				DomeUnitCore player = DomeSceneCore.Instance.LocalPlayerUnit;
				if (player == null || player.Position == null)
				{
					// With no local player a fixed large squared distance of 10000 is returned.
					return 10000;
				}
				return (CurrPosition - player.Position.CurrPosition).sqrMagnitude;
			}
		}

		// fMoveSpeed: 战斗属性里的速度(千分之一单位/秒)
		public void SetMoveSpeed(int move_speed)
		{
			// Example: 3500 gives 3.5 units/s. If a move runs at 7 on base 3.5 and the new value
			// is 1750 (1.75), fSpeed becomes 7*0.5=3.5, so the ratio to the base speed is kept.
			float speed = move_speed * 0.001f;
			if (moveAction != null && fBaseSpeed > 0)
			{
				fSpeed *= speed / fBaseSpeed;
			}
			fBaseSpeed = speed;
		}

		public void MoveTo(Vector3 goal, float speed, ActionBase action, bool face_move)
		{
			goalPos = goal;
			fSpeed = speed;
			moveAction = action;
			faceMove = face_move;
			// The base speed is filled from the combat part when it is unset, so a later
			// SetMoveSpeed has a base to scale against.
			if (fBaseSpeed <= 0 && unit.CombatPart)
			{
				fBaseSpeed = unit.CombatPart.fMoveSpeed * 0.001f;
			}
		}

		// action 为 null 时停下任何移动
		public void Stop(ActionBase action)
		{
			if (action == null || action == moveAction)
			{
				moveAction = null;
			}
		}

		public void Updated(DomeSceneCore scene)
		{
			if (moveAction == null || unit.IsDead)
			{
				return;
			}
			Vector3 diff = goalPos - trans.position;
			float step = fSpeed * Time.deltaTime;
			Vector3 flat = new Vector3(diff.x, 0, diff.z);
			// Turning only happens with a horizontal offset, avoiding a zero-length direction when
			// the goal is straight above or below.
			if (faceMove && flat.sqrMagnitude > 0.0001f)
			{
				unit.TurnToDir(flat);
			}
			// When the remaining distance fits in this frame's step, the unit moves exactly onto
			// the goal and arrives instead of overshooting.
			if (diff.magnitude > step)
			{
				Move(diff.normalized * step);
				return;
			}
			Move(diff);
			Arrive(goalPos);
		}

		private void Move(Vector3 motion)
		{
			if (controller != null && controller.enabled && trans.gameObject.activeInHierarchy)
			{
				controller.Move(motion);
			}
			else
			{
				trans.position += motion;
			}
		}

		// 到达: 结束动作, 通知, 没有别的移动接上就走下一个路点
		private void Arrive(Vector3 goal)
		{
			ActionBase action = moveAction;
			// moveAction is cleared before FinishAction, so a MoveTo issued during the finish
			// callbacks is not wiped. The later null check then only continues the path if nothing
			// else has started moving the unit.
			moveAction = null;
			unit.FinishAction(action);
			if (!(action is TravelAction))
			{
				return;
			}
			if (OnFinishMoveToGoal != null)
			{
				OnFinishMoveToGoal(unit, goal);
			}
			if (moveAction == null && navPathPoint.Count > 0)
			{
				unit.FindRoad(navPathPoint.Dequeue(), OnFinishMoveToGoal);
			}
		}
	}
}
