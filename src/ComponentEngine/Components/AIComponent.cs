/*
 * Drives one monster's combat decisions at most once per scene frame. Updated picks a target
 * through FindTarget and then tries Attack. If no skill fires, it closes in through a slot from
 * the target's AroundPosComponent or turns to face the target. With no target it calls Wander.
 * Hatred comes from ModifyHatred and from enemies spotted inside the alert radius, and FindTarget
 * prunes it. Updated does nothing until Init has set the unit and Start has set isRunning.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ComponentEngine
{
	// 怪物的 AI: 警戒范围内发现敌人, 追击仇恨最高的, 进入技能范围就出招; 没有目标时巡逻或回到出生点
	public sealed class AIComponent : DomeComponent, DomeInterface, DomeSceneUpdateEvent
	{
		private DomeUnitCore unit;
		private List<SkillData> skills;
		private float fAlertRadius;
		private List<string> preferTargets;			// 优先攻击的单位名
		private Dictionary<DomeUnitCore, int> hatreds = new Dictionary<DomeUnitCore, int>();
		private DomeUnitCore target;
		private bool isRunning;
		private float fPauseEnd;
		private float fNextAttack;
		/// <summary>
		/// Holds the last scene frame handled, so a second Updated call within the same frame
		/// returns at once.
		/// </summary>
		private int iLastFrame = -1;
		private int iPatrolIndex;
		private Vector3 lastGoal;

		public override void Activated()
		{
			DomeComponentMeta.RegistryObject(this);
		}

		public override void Deactivated()
		{
			LeaveTarget();
			DomeComponentMeta.UnRegistryObject(this);
		}

		public void Init(DomeUnitCore unit, List<SkillData> skills, float alert_radius)
		{
			this.unit = unit;
			this.skills = skills;
			fAlertRadius = alert_radius;
		}

		// 换一套控制 (没有 AI 脚本文件, 各单位同一套判断): 重新开始判断
		public void ChangeAiControl(string ai)
		{
			Reset();
		}

		public void Start(List<string> target)
		{
			preferTargets = target;
			isRunning = true;
		}

		public void TriggerAiPause(float time)
		{
			// Takes the later of the current end and the new one, so a short pause cannot cut a
			// longer one short: with a pause ending at 12 s, TriggerAiPause(1) at 10 s keeps
			// max(12, 11) = 12.
			fPauseEnd = Mathf.Max(fPauseEnd, Time.time + time);
		}

		// 受到伤害 (或被反伤) 时加仇恨
		public void ModifyHatred(DomeUnitCore caster, int value)
		{
			// Ignores null, the unit itself and units of the same camp.
			if (caster == null || caster == unit || caster.bCamp == unit.bCamp)
			{
				return;
			}
			int hatred;
			// TryGetValue leaves hatred at 0 on a first hit. The absolute value is added, so a
			// first hit of -30 stores 30.
			hatreds.TryGetValue(caster, out hatred);
			hatreds[caster] = hatred + Mathf.Abs(value);
		}

		// 忘掉仇恨与目标, 重新开始判断
		public void Reset()
		{
			hatreds.Clear();
			LeaveTarget();
			fPauseEnd = 0f;
		}

		private void LeaveTarget()
		{
			// Releases this unit's place in the target's AroundPos before forgetting the target.
			if (target != null && target.AroundPos)
			{
				target.AroundPos.Release(unit);
			}
			target = null;
		}

		private bool IsEnemy(DomeUnitCore other)
		{
			return other != null && other != unit && !other.IsDead && other.CombatPart && other.bCamp != unit.bCamp
				&& (other.uType == EUnitType.EPlayer || other.uType == EUnitType.EVirtualPlayer || other.uType == EUnitType.EMonster || other.uType == EUnitType.EPet)
				&& other.BaseGameObject && other.BaseGameObject.activeSelf;
		}

		private float SqrDis(DomeUnitCore other)
		{
			Vector3 diff = other.Transform.position - unit.Transform.position;
			diff.y = 0;
			return diff.sqrMagnitude;
		}

		// 看得见(追击范围内)的敌人中仇恨最高的, 一样高取最近的; 警戒范围内新发现的敌人仇恨为 0
		private DomeUnitCore FindTarget(DomeSceneCore scene)
		{
			// The chase range is never below the alert radius, so an enemy just noticed at the
			// alert edge is not dropped straight away by the second loop.
			float chase = unit.CombatPart ? Mathf.Max(unit.CombatPart.fChaseRange, fAlertRadius) : fAlertRadius;
			foreach (DomeUnitCore other in scene.GetAllUnitsList())
			{
				if (IsEnemy(other) && !hatreds.ContainsKey(other) && SqrDis(other) <= fAlertRadius * fAlertRadius)
				{
					hatreds.Add(other, 0);
				}
			}
			DomeUnitCore best = null;
			int best_hatred = -1;
			float best_dis = 0f;
			// Loops over a copy of the keys because entries are removed inside the loop.
			foreach (DomeUnitCore other in new List<DomeUnitCore>(hatreds.Keys))
			{
				float dis = other != null ? SqrDis(other) : 0f;
				if (!IsEnemy(other) || dis > chase * chase)
				{
					hatreds.Remove(other);
					continue;
				}
				int hatred = hatreds[other];
				if (preferTargets != null && preferTargets.Contains(other.strName))
				{
					// A preferred name outranks any hatred. Several preferred units all tie at
					// int.MaxValue, so the nearest of them wins.
					hatred = int.MaxValue;
				}
				if (best == null || hatred > best_hatred || (hatred == best_hatred && dis < best_dis))
				{
					best = other;
					best_hatred = hatred;
					best_dis = dis;
				}
			}
			return best;
		}

		public void Updated(DomeSceneCore scene)
		{
			// Skips when stopped, uninitialised, dead, paused, or already run this frame.
			if (!isRunning || unit == null || unit.IsDead || Time.time < fPauseEnd || scene.iCurrSelfFrameNumber == iLastFrame)
			{
				return;
			}
			iLastFrame = scene.iCurrSelfFrameNumber;
			// No new decision is made while a skill is still playing, so the target and movement
			// stay as they were.
			if (unit.AttackQueue && unit.AttackQueue.IsPlaying)
			{
				return;
			}

			DomeUnitCore found = FindTarget(scene);
			if (found != target)
			{
				LeaveTarget();
				target = found;
			}
			if (target == null)
			{
				Wander(scene);
				return;
			}

			// Measures the distance to the target's edge, the centre distance minus RealScale, so
			// larger targets come within range sooner.
			float dis = Mathf.Sqrt(SqrDis(target)) - target.RealScale;
			if (Time.time >= fNextAttack && Attack(scene, dis))
			{
				// fAttackInterval is in milliseconds: 1500 allows the next try 1.5 s later.
				// Without a CombatPart the wait is 1 s.
				fNextAttack = Time.time + (unit.CombatPart ? unit.CombatPart.fAttackInterval * 0.001f : 1f);
				return;
			}
			// The approach distance is the longest skill reach, but never below 1.5.
			float range = 1.5f;
			foreach (SkillData skill in skills)
			{
				range = Mathf.Max(range, skill.fMaxAttackRange);
			}
			if (dis > range)
			{
				if (target.AroundPos == null)
				{
					target.AddComponent<AroundPosComponent>();
				}
				// Passes 80% of the reach plus the target's scale. With reach 5 and RealScale 1
				// that is 5 from the centre, which leaves an edge distance of 4, inside the reach
				// of 5.
				MoveTo(scene, target.AroundPos.GetPos(unit, range * 0.8f + target.RealScale));
			}
			else
			{
				unit.TurnTo(target.Transform.position);
			}
		}

		// 从后往前试技能 (后面的技能更强, 冷却中的放不出), 放出一个即可
		private bool Attack(DomeSceneCore scene, float dis)
		{
			// A skill whose [fMinAttackRange, fMaxAttackRange] window does not hold the distance
			// is skipped. The first skill DoAction accepts ends the search.
			for (int i = skills.Count - 1; i >= 0; i--)
			{
				SkillData skill = skills[i];
				if (dis > skill.fMaxAttackRange || dis < skill.fMinAttackRange)
				{
					continue;
				}
				unit.TurnTo(target.Transform.position);
				FrameAttackSync sync = new FrameAttackSync(unit.iRealId, (uint)scene.iCurrSelfFrameNumber);
				// AttackNumber is post-incremented, so every sync gets a new number even when
				// DoAction rejects it.
				sync.iAttackNumber = unit.AttackNumber++;
				sync.iSkillId = skill.iBaseSkillId;
				sync.goalPos = target.Transform.position;
				sync.hadTargetPos = true;
				if (unit.DoAction(sync, scene))
				{
					return true;
				}
			}
			return false;
		}

		private void MoveTo(DomeSceneCore scene, Vector3 goal)
		{
			// 箭塔, 陷阱等不会走
			if (unit.CombatPart == null || unit.CombatPart.fMoveSpeed <= 0 || unit.uType == EUnitType.ETower || unit.uType == EUnitType.ECollection || unit.uType == EUnitType.EMechansiam)
			{
				return;
			}
			// While already moving, a goal within 0.5 units of the last one sent (0.25 squared) is
			// not sent again, which avoids a new travel order every frame of a chase.
			bool moving = (unit.GetActionState(scene.iCurrSelfFrameNumber) & Fabric.STATE_MOVE) != 0;
			if (moving && (goal - lastGoal).sqrMagnitude < 0.25f)
			{
				return;
			}
			lastGoal = goal;
			FrameTravelSync travel = new FrameTravelSync(unit.iRealId, (uint)scene.iCurrSelfFrameNumber, unit.Position.CurrPosition, goal);
			travel.isAiControl = true;
			unit.DoAction(travel, scene);
		}

		// 没有目标: 沿巡逻点走, 没有巡逻点就回出生点
		private void Wander(DomeSceneCore scene)
		{
			// Waits for any current move to finish before choosing the next point.
			if ((unit.GetActionState(scene.iCurrSelfFrameNumber) & Fabric.STATE_MOVE) != 0)
			{
				return;
			}
			Vector3 goal = unit.originPos;
			if (unit.patrols != null && unit.patrols.Length > 0)
			{
				// The index wraps with modulo. Within 0.5 units of the current point it advances,
				// so with 3 points index 2 becomes 3, which is point 0.
				goal = unit.patrols[iPatrolIndex % unit.patrols.Length];
				Vector3 diff = goal - unit.Position.CurrPosition;
				diff.y = 0;
				if (diff.sqrMagnitude < 0.25f)
				{
					iPatrolIndex++;
					goal = unit.patrols[iPatrolIndex % unit.patrols.Length];
				}
			}
			Vector3 left = goal - unit.Position.CurrPosition;
			left.y = 0;
			// Moves only when more than 0.5 units (flat distance) from the goal, so a unit already
			// at its origin stays put.
			if (left.sqrMagnitude >= 0.25f)
			{
				MoveTo(scene, goal);
			}
		}
	}
}
