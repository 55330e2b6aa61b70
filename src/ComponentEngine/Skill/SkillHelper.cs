/*
 * Runs one cast of a skill. Play picks a segment of the skill's action list and starts its first
 * action. Update is then called every frame and advances one ActionHelper at a time until it
 * reaches end_index, which only Play sets, so Play must come first. Each ActionHelper moves the
 * caster, starts effects and emitters, and fires its hits on time through CheckHit, DoHit and
 * Damage. Stop ends the cast and halts visuals and emitters keyed to this helper and its
 * attack_id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ComponentEngine
{
	// 一次出招: 播放技能的一段动作, 结算命中
	public class SkillHelper
	{
		public DomeUnitCore master;
		public Skill skill;
		public int skill_id;
		public int attack_id;					// 出招编号 (FrameAttackSync.iAttackNumber)
		public DomeUnitCore target;
		public Vector3 target_pos;
		public ActionHelper current_action;
		/// <summary>
		/// Exclusive end of the segment Play chose; Update stops before this index.
		/// </summary>
		private int end_index;

		public SkillHelper(DomeUnitCore master, Skill skill, int attack_id)
		{
			this.master = master;
			this.skill = skill;
			this.skill_id = skill.id;
			this.attack_id = attack_id;
			// Default aim point at max_range straight ahead, used when no target is set before
			// Play.
			target_pos = master.Transform.position + master.Transform.forward * skill.max_range;
		}

		// 开始播放第 action_base_id 段 (从 1 数), 返回它的第一个动作
		public ActionHelper Play(int action_base_id)
		{
			int segment = 0;
			int begin = -1;
			end_index = skill.actions.Count;
			// A segment starts at index 0 and at each action whose trigger mode is not TM_NORMAL.
			// Example: boundaries at 0, 2 and 4 with action_base_id 2 give begin = 2, and index 4
			// then sets end_index = 4, so actions 2 and 3 play. Values below 1 act as 1. If the
			// request is past the last segment, begin stays -1 and Play returns null.
			for (int i = 0; i < skill.actions.Count; i++)
			{
				if (i == 0 || skill.actions[i].triger_mode != EnumTriggerMode.TM_NORMAL)
				{
					segment++;
					if (begin >= 0)
					{
						end_index = i;
						break;
					}
					if (segment >= Mathf.Max(1, action_base_id))
					{
						begin = i;
					}
				}
			}
			if (begin < 0)
			{
				return null;
			}
			// A live target's current position replaces the default aim, and the caster turns
			// toward it before the first action starts.
			if (target)
			{
				target_pos = target.Transform.position;
			}
			master.TurnTo(target_pos);
			current_action = new ActionHelper(this, begin);
			current_action.Start();
			return current_action;
		}

		// 每帧调用, 返回 false 表示这一段播完
		public bool Update()
		{
			if (current_action == null)
			{
				return false;
			}
			if (!current_action.Update())
			{
				return true;
			}
			int next = current_action.action_index + 1;
			if (next >= end_index || master.IsDead)
			{
				current_action = null;
				return false;
			}
			current_action = new ActionHelper(this, next);
			current_action.Start();
			return true;
		}

		// 打断: 停止特效与未发射的子弹
		public void Stop()
		{
			// With current_action cleared, later Update calls return false.
			current_action = null;
			VisualManager.Instance.InterruptSkillVisual(master, attack_id);
			BulletManager.Instance.StopEmiter(this);
		}

		// 判定 center/rot 处的范围, 对其中的敌人结算命中
		public void CheckHit(Hit hit, Vector3 center, Quaternion rot, Bullet bullet)
		{
			// Self hits skip the area test and apply to the caster once, at center.
			if (hit.to_self)
			{
				DoHit(hit, master, bullet, center);
				return;
			}
			foreach (DomeUnitCore unit in DomeSceneCore.Instance.GetAllUnitsList())
			{
				// Every scene unit is tested, with its controller radius as size, and each enemy
				// inside gets its own DoHit, so one Hit can strike several units.
				if (IsEnemy(unit) && hit.collision.Contains(center, rot, unit.Transform.position, unit.Controller.radius))
				{
					DoHit(hit, unit, bullet, center);
				}
			}
		}

		// 单位的挂点骨骼, 没有则为单位自身
		public static Transform GetBone(DomeUnitCore unit, string name)
		{
			Transform bone;
			// Falls back to the unit's own transform when name is null, the unit has no Action, or
			// the bone is not registered.
			if (name == null || !unit.Action || !unit.Action.Bones.TryGetValue(name, out bone))
			{
				return unit.Transform;
			}
			return bone;
		}

		public bool IsEnemy(DomeUnitCore unit)
		{
			// Only the four listed unit types qualify; any other type, such as ETower, is never
			// treated as an enemy here.
			return unit && unit != master && !unit.IsDead && unit.CombatPart && unit.bCamp != master.bCamp
				&& (unit.uType == EUnitType.EPlayer || unit.uType == EUnitType.EVirtualPlayer || unit.uType == EUnitType.EMonster || unit.uType == EUnitType.EPet)
				&& unit.BaseGameObject && unit.BaseGameObject.activeSelf;
		}

		// 一次命中: 伤害, 受击特效, 效果, 位移
		public void DoHit(Hit hit, DomeUnitCore unit, Bullet bullet, Vector3 hit_pos)
		{
			DomeSceneCore scene = DomeSceneCore.Instance;
			CombatPartComponent attack = master.CombatPart;
			CombatPartComponent defend = unit.CombatPart;
			// Nothing happens, not even energy regain, when either side lacks a combat part or the
			// target is already dead.
			if (!attack || !defend || unit.IsDead)
			{
				return;
			}
			uint frame = (uint)scene.iCurrSelfFrameNumber;
			master.IsInBattle = true;
			unit.IsInBattle = true;

			// Energy is granted for each unit hit and before the dodge roll, so a dodged hit still
			// grants it.
			if (hit.energy_regain > 0)
			{
				attack.ChangeAttribute(EnumAttrType.iCurEnergy, hit.energy_regain);
			}
			int damage = 0;
			if (!hit.to_self)
			{
				// A dodge shows its prompt and skips damage, effects, elems and shift alike.
				if (defend.ShouldDodge(attack, UnityEngine.Random.value))
				{
					scene.AppendUnitPromptMsg(unit, new NormalPromptMsg("闪避", Color.white, true));
					return;
				}
				damage = Damage(hit, unit);
				if (unit.Action)
				{
					VisualManager.Instance.PlayEffectBundle(unit.Transform, unit.Action.Bones, hit.effect ?? unit.iHitVisual, VisualType.EOther, unit.RealScale);
				}
				// A killing blow skips elems and shift.
				if (unit.IsDead)
				{
					return;
				}
			}

			// Plain elems are attached to the target; hurt and cure elems settle one tick here
			// instead of being attached.
			for (int i = 0; i < hit.elems.Count; i++)
			{
				BaseElem elem = hit.elems[i];
				HurtBuffElem hurt = elem as HurtBuffElem;
				CureBuffElem cure = elem as CureBuffElem;
				if (hurt == null && cure == null)
				{
					defend.AttachElem(elem, frame, master, this, bullet);
					continue;
				}
				// 持续伤害/治疗: 先结算一次, 再由效果按间隔重复 (DomeUnitCore 处理 EHitDamage 时挂上效果)
				int value = Mathf.Max(1, Convert.ToInt32(FightManager.CalculatorValue(hurt != null ? hurt.formula : cure.formula, master, unit, this, bullet, damage)));
				FrameHitSync.HitDamage hd = new FrameHitSync.HitDamage();
				hd.iRole = unit.iRealId;
				hd.iCast = master.iRealId;
				hd.iHurt = cure != null ? value : -value;
				hd.iElemBaseid = elem.baseid;
				// HP changes before the sync is built, so iHpAfter and iArmorAfter carry the
				// values after this tick.
				defend.ChangeAttribute(EnumAttrType.iCurrHp, hd.iHurt);
				hd.iHpAfter = defend.iCurrHp;
				hd.iArmorAfter = defend.iCurrArmor;
				FrameHitDamageSync sync = new FrameHitDamageSync(unit.iRealId, frame, hd, hit);
				sync.castUnit = master;
				unit.DoAction(sync, scene);
			}

			if (hit.shift != null && !hit.to_self && !unit.IsDead && unit.uType != EUnitType.ETower)
			{
				unit.DoAction(new FrameShiftSync(unit.iRealId, frame, hit, hit_pos, hit.shift.TargetPos(unit, master), master), scene);
			}
		}

		// 伤害: 攻击力代入公式, 防御, 属性, 暴击, 被动效果, 护盾; 返回扣掉的血量
		private int Damage(Hit hit, DomeUnitCore unit)
		{
			CombatPartComponent attack = master.CombatPart;
			CombatPartComponent defend = unit.CombatPart;
			// Random.Range on ints excludes its upper bound, so the +1 makes iMaxAttack reachable;
			// 10..12 yields 10, 11 or 12.
			int damage = UnityEngine.Random.Range(attack.iMinAttack, attack.iMaxAttack + 1);
			damage = Convert.ToInt32(FightManager.CalculatorValue(hit.formula, master, unit, this, null, damage));
			// A formula result of 0 or less ends here with no prompt, hatred, passives or HP
			// change.
			if (damage <= 0)
			{
				return 0;
			}
			// The crit factor starts at 1000, and CalcBaseDamage raising it is the only sign of a
			// crit.
			float criti_factor = 1000f;
			damage = defend.CalcFinalDamage(attack, damage, hit.skill_type) + defend.CalcExtraAbilityDamage(attack);
			attack.CalcBaseDamage(ref criti_factor, ref damage, defend, hit.skill_type);
			object[] parms = new object[] { damage, skill_id };
			// Passives run after defense and crit are applied but before shields; CalcShieldDamage
			// then lowers damage by ref.
			attack.CheckPassivityElem(ElemTriggerType.EAttack, master, unit, parms);
			defend.CheckPassivityElem(ElemTriggerType.EHurt, master, unit, parms);
			defend.CalcShieldDamage(ref damage, master);
			if (unit.AI)
			{
				unit.AI.ModifyHatred(master, damage);
			}
			bool crit = criti_factor > 1000f;
			DomeSceneCore.Instance.AppendUnitPromptMsg(unit, new CombatPromptMsg(damage, master.uType, hit.skill_type == 2 ? 1 : 0, crit, true));
			// The value returned is after shields, and DoHit passes it into hurt and cure
			// formulas.
			defend.ChangeAttribute(EnumAttrType.iCurrHp, -damage, crit);
			return damage;
		}
	}

	// 技能中一个动作的播放
	public class ActionHelper
	{
		public SkillHelper skill_helper;
		public Action action;
		public int action_index;
		public int iAttackNumber;
		public float start_time;
		/// <summary>
		/// One flag per hit, so each hit fires exactly once per action.
		/// </summary>
		private bool[] hit_done;
		/// <summary>
		/// Elapsed time at the previous Update; the offset move only covers the time since then.
		/// </summary>
		private float last_time;

		public ActionHelper(SkillHelper skill_helper, int action_index)
		{
			this.skill_helper = skill_helper;
			this.action_index = action_index;
			this.action = skill_helper.skill.actions[action_index];
			this.iAttackNumber = skill_helper.attack_id;
			hit_done = new bool[action.hits.Count];
		}

		public void Start()
		{
			DomeUnitCore master = skill_helper.master;
			start_time = Time.time;
			master.AddAttackCache(this, skill_helper.target);
			if (master.Action && !string.IsNullOrEmpty(action.animation))
			{
				master.Action.PlayAnimation(action.animation, 0.1f, false, action.speed);
			}
			foreach (EffectBundle eb in action.effects)
			{
				// The bone comes from the visual's binding, and a null visual uses the caster's
				// transform.
				VisualManager.Instance.PlayVisualEffect(skill_helper, SkillHelper.GetBone(master, eb.visual != null ? eb.visual.binding : null), eb.visual, VisualType.EAction, master.RealScale);
				VisualManager.Instance.PlaySoundEffect(master.BaseGameObject, eb.sound);
				VisualManager.Instance.PlayShockEffect(master.Transform.position, eb.shock);
			}
			if (!string.IsNullOrEmpty(action.hide_bone))
			{
				VisualManager.Instance.PlayHideEffect(master.BaseGameObject, action);
			}
			foreach (BulletSuit suit in action.bullets)
			{
				foreach (Emiter emiter in suit.emiters)
				{
					// One EmiterHelper per emitter is registered with BulletManager, which Stop
					// clears through StopEmiter.
					BulletManager.Instance.AddEmiter(new EmiterHelper(emiter, master, suit.bullet, this));
				}
			}
		}

		// 每帧调用, 返回 true 表示动作结束
		public bool Update()
		{
			DomeUnitCore master = skill_helper.master;
			float now = Time.time - start_time;
			// 自身位移
			if (action.offset_e > action.offset_s && last_time < action.offset_e && master.BaseGameObject.activeSelf)
			{
				float from = Mathf.Max(last_time, action.offset_s);
				float to = Mathf.Min(now, action.offset_e);
				if (to > from)
				{
					master.Controller.Move(master.Transform.TransformDirection(action.offset) * ((to - from) / (action.offset_e - action.offset_s)));
				}
			}
			last_time = now;
			// 到时的命中
			bool hits_done = true;
			// A due hit fires on the first frame at or past its time, using the caster's position
			// and rotation at that moment.
			for (int i = 0; i < hit_done.Length; i++)
			{
				if (!hit_done[i] && now >= action.hits[i].time)
				{
					hit_done[i] = true;
					skill_helper.CheckHit(action.hits[i], master.Transform.position, master.Transform.rotation, null);
				}
				hits_done &= hit_done[i];
			}
			// The action ends only after both its duration and all its hits have passed, so a hit
			// timed past action.time lengthens the action.
			return now >= action.time && hits_done;
		}
	}
}
