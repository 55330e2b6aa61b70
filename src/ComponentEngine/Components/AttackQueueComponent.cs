/*
 * Runs one unit's skills segment by segment. PlaySkill stores a request as pending while the
 * current segment can't be broken; otherwise it stops the current skill and calls Play. Updated
 * advances the current SkillHelper. When a segment ends, it plays the pending request or returns
 * to idle. Playing the same skill id again counts as a combo and continues from iSegment. Energy
 * and cooldown are checked and charged only when a skill starts from segment one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ComponentEngine
{
	// 出招队列: 按顺序播放技能一段里的动作; 动作未播完时再出招先排队, 播完接着放 (连击)
	public sealed class AttackQueueComponent : DomeComponent, DomeInterface, DomeSceneUpdateEvent
	{
		private DomeUnitCore unit;
		private SkillHelper current;
		private int iSegment;							// 当前是技能的第几段 (从 1 数)
		private FrameAttackSync pending;
		private Dictionary<int, float> readyTime = new Dictionary<int, float>();	// 技能 -> 冷却结束的时刻

		public override void Activated()
		{
			unit = (DomeUnitCore)Entity;
			DomeComponentMeta.RegistryObject(this);
		}

		public override void Deactivated()
		{
			Clear();
			DomeComponentMeta.UnRegistryObject(this);
		}

		public bool IsPlaying
		{
			get { return current != null; }
		}

		// 没在出招, 或正在收招 (can_skip 的动作) 时可以被移动打断
		public bool CanBreak
		{
			get { return current == null || current.current_action == null || current.current_action.action.can_skip; }
		}

		public bool PlaySkill(FrameAttackSync sync, DomeSceneCore scene)
		{
			Skill skill = sync.skillData ?? FightManager.GetSkill(sync.iSkillId);
			if (skill == null || unit.IsDead || (unit.GetAffairState(scene.iCurrSelfFrameNumber) & Fabric.STATE_ATTACK) != 0)
			{
				return false;
			}
			// Only one pending request is kept, and a newer one replaces it. Returning true
			// reports the request as accepted even though it has not played yet.
			if (current != null && !CanBreak)
			{
				pending = sync;
				return true;
			}
			bool combo = current != null && current.skill_id == sync.iSkillId;
			Stop();
			return Play(sync, skill, combo);
		}

		// combo: 同一技能接着出下一段, 否则从第一段开始
		private bool Play(FrameAttackSync sync, Skill skill, bool combo)
		{
			// An explicit iActionBaseId wins. Otherwise a combo steps to the next segment and
			// wraps to 1 past the last: with 3 segments and iSegment 3, a combo gives 4, which
			// becomes 1.
			int segment = sync.iActionBaseId > 0 ? sync.iActionBaseId : (combo ? iSegment + 1 : 1);
			if (segment > SegmentCount(skill))
			{
				segment = 1;
			}
			SkillData data = unit.GetSkillData(sync.iSkillId);
			// Cooldown and energy apply only to segment one and only when the unit has SkillData
			// for the skill, so later combo segments pass without them.
			if (segment == 1 && data != null)
			{
				float ready;
				if (readyTime.TryGetValue(sync.iSkillId, out ready) && Time.time < ready)
				{
					return false;
				}
				if (unit.CombatPart && unit.CombatPart.iCurrEnergy < data.iCostEnergy)
				{
					return false;
				}
			}

			SkillHelper helper = new SkillHelper(unit, skill, sync.iAttackNumber);
			if (sync.hadTargetPos)
			{
				helper.target_pos = sync.goalPos;
			}
			else
			{
				helper.target = FindTarget(helper, skill.max_range);
			}
			if (unit.Position)
			{
				unit.StandBy();
			}
			// Nothing is stored until helper.Play returns an action, so a failed play leaves
			// current null after the Stop in PlaySkill.
			ActionHelper action = helper.Play(segment);
			if (action == null)
			{
				return false;
			}
			current = helper;
			iSegment = segment;
			unit.Action.current_action = action;
			if (unit.Action.OnPlayAction != null)
			{
				unit.Action.OnPlayAction(sync);
			}
			if (segment == 1 && data != null)
			{
				// Charged only after the action has started, so a failed start costs nothing.
				CostSkill(data);
			}
			return true;
		}

		// 技能的段数: 第一个动作和每个点击触发的动作开始一段
		private static int SegmentCount(Skill skill)
		{
			int count = 0;
			for (int i = 0; i < skill.actions.Count; i++)
			{
				// For actions normal, click, normal, click, the count is 3: index 0 and the two
				// non-normal actions.
				if (i == 0 || skill.actions[i].triger_mode != EnumTriggerMode.TM_NORMAL)
				{
					count++;
				}
			}
			return count;
		}

		// 能量消耗与冷却
		private void CostSkill(SkillData data)
		{
			if (data.iCostEnergy > 0 && unit.CombatPart)
			{
				unit.CombatPart.ChangeAttribute(EnumAttrType.iCurEnergy, -data.iCostEnergy);
			}
			if (data.fColdTime > 0)
			{
				float cold = unit.CombatPart ? unit.CombatPart.CalcFinalSkillCold(data.fColdTime) : data.fColdTime;
				readyTime[data.iBaseSkillId] = Time.time + cold;
				// The local player's UI is told the final cooldown in milliseconds, so 2.5 s
				// becomes 2500.
				if (unit.iRealId == DomeSceneCore.Instance.LocalPlayerId && DomeSceneCore.Instance.localPlayAttackDelegate != null)
				{
					DomeSceneCore.Instance.localPlayAttackDelegate(data.iPos, 1, (int)(cold * 1000));
				}
			}
		}

		// 技能范围内最近的敌人
		private DomeUnitCore FindTarget(SkillHelper helper, float range)
		{
			DomeUnitCore target = null;
			// The search starts at (range + 1) squared, so an enemy up to one unit beyond the
			// skill range can still be chosen. This distance includes height.
			float best = (range + 1f) * (range + 1f);
			foreach (DomeUnitCore other in DomeSceneCore.Instance.GetAllUnitsList())
			{
				if (!helper.IsEnemy(other))
				{
					continue;
				}
				float dis = (other.Transform.position - unit.Transform.position).sqrMagnitude;
				if (dis < best)
				{
					best = dis;
					target = other;
				}
			}
			return target;
		}

		private void Stop()
		{
			if (current != null)
			{
				current.Stop();
				current = null;
			}
			if (unit.Action)
			{
				unit.Action.current_action = null;
			}
		}

		// 中断技能并清空排队
		public void Clear()
		{
			// pending is always dropped, but idle is requested only when a skill was playing.
			pending = null;
			if (current != null)
			{
				Stop();
				if (unit.Action)
				{
					unit.Action.PlayIdle(false);
				}
			}
		}

		public void Updated(DomeSceneCore scene)
		{
			if (current == null)
			{
				return;
			}
			if (unit.IsDead)
			{
				// A dead unit's skill and queue are dropped without requesting idle.
				pending = null;
				Stop();
				return;
			}
			if (current.Update())
			{
				// Keeps ActionComponent's current_action in step with the helper as it moves
				// between actions.
				unit.Action.current_action = current.current_action;
				return;
			}
			// 这一段播完: 有排队的接着出, 否则回待机
			SkillHelper done = current;
			current = null;
			unit.Action.current_action = null;
			FrameAttackSync next = pending;
			pending = null;
			// The pending request is played only if the unit can still attack. Whether it is a
			// combo is judged against the skill that just finished.
			if (next != null && !unit.IsDead && (unit.GetAffairState(scene.iCurrSelfFrameNumber) & Fabric.STATE_ATTACK) == 0)
			{
				Skill skill = next.skillData ?? FightManager.GetSkill(next.iSkillId);
				if (skill != null && Play(next, skill, done.skill_id == next.iSkillId))
				{
					return;
				}
			}
			unit.Action.PlayIdle(false);
		}
	}
}
