/*
 * Plays a unit's animations and hit shifts, and each scene frame advances the unit's Fabric state
 * through GetAffairState. Every play method goes through PlayClip, which resolves names with
 * FindClip. PlayIdle and PlayMove give way while current_action is set or the unit is dead, so
 * skill animations run by AttackQueueComponent are not overridden. Updated also steps the active
 * shifts and fires the end callback of PlaySpecifiedAnimation once its computed end time has
 * passed. Activated expects Entity to be a DomeUnitCore with a BaseGameObject.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ComponentEngine
{
	public delegate void OnShiftEndDelegate(DomeUnitCore unit);
	public delegate void OnPlayActionDelegate(FrameAttackSync attack);
	public delegate void OnAnimationEndDelegate(DomeUnitCore unit, string animation);

	// 单位的动画与表现: 待机, 移动, 技能动作, 死亡, 受击位移; 每帧推进单位的 Fabric
	public sealed class ActionComponent : DomeComponent, DomeInterface, DomeSceneUpdateEvent
	{
		public string current_animation;
		public ActionHelper current_action;					// 正在放的技能动作 (AttackQueue 设置)
		public Stack<Vector4> shift_stacked_positions = new Stack<Vector4>();	// 记录位移的出发点, w 为弧线高度
		public OnShiftEndDelegate OnShiftEnd;
		public OnPlayActionDelegate OnPlayAction;			// 出招时

		private DomeUnitCore unit;
		private Animation animation;
		private Dictionary<string, Transform> bones = new Dictionary<string, Transform>();
		private List<ShiftImplement> shifts = new List<ShiftImplement>();
		private float fAnimSpeed = 1f;
		private bool isFrozen;
		/// <summary>
		/// -1 means no end is pending. PlayClip resets it, so starting any clip cancels a pending
		/// end callback.
		/// </summary>
		private float fSpecifiedEnd = -1f;					// 指定动画播完的时刻
		private OnAnimationEndDelegate onSpecifiedEnd;

		public override void Activated()
		{
			unit = (DomeUnitCore)Entity;
			GameObject go = unit.BaseGameObject;
			animation = go.GetComponentInChildren<Animation>();
			if (animation == null)
			{
				animation = go.GetComponent<Animation>();
			}
			ComponentUtils.EnumNode(go.transform, ref bones);
			// Makes sure a "Root" entry exists, using the object's own transform when the model
			// has none.
			if (!bones.ContainsKey("Root"))
			{
				bones.Add("Root", go.transform);
			}
			DomeComponentMeta.RegistryObject(this);
		}

		public override void Deactivated()
		{
			DomeComponentMeta.UnRegistryObject(this);
		}

		// 骨骼名 -> 骨骼, 特效的挂点
		public Dictionary<string, Transform> Bones
		{
			get { return bones; }
		}

		// 动画名可以是简称 (daiji1), 模型里的全名是 "前缀_前缀_简称", 有武器标记时优先带武器的
		private string FindClip(string name)
		{
			if (animation == null || string.IsNullOrEmpty(name))
			{
				return null;
			}
			// An exact name wins. Otherwise the first clip met that ends in "_" + name is taken,
			// unless one that also contains the weapon flag (set, and not "-1") turns up: for
			// daiji1 with flag w2, a_w2_daiji1 beats a_b_daiji1.
			if (animation.GetClip(name) != null)
			{
				return name;
			}
			string found = null;
			foreach (AnimationState state in animation)
			{
				if (state.name.EndsWith("_" + name))
				{
					if (!string.IsNullOrEmpty(unit.strWeaponFlag) && unit.strWeaponFlag != "-1" && state.name.Contains(unit.strWeaponFlag))
					{
						return state.name;
					}
					found = found ?? state.name;
				}
			}
			return found;
		}

		private bool PlayClip(string name, float fade, WrapMode wrap, float speed, bool force)
		{
			string clip = FindClip(name);
			if (clip == null)
			{
				return false;
			}
			fSpecifiedEnd = -1f;
			// Without force, a clip that is already playing keeps running instead of restarting.
			// fSpecifiedEnd has still been cleared above.
			if (!force && clip == current_animation && animation.IsPlaying(clip))
			{
				return true;
			}
			AnimationState state = animation[clip];
			state.wrapMode = wrap;
			fAnimSpeed = speed;
			// A frozen unit gets speed 0, but the requested speed is kept in fAnimSpeed for
			// SetFrozen to restore.
			state.speed = isFrozen ? 0f : speed;
			if (fade > 0)
			{
				animation.CrossFade(clip, fade);
			}
			else
			{
				animation.Play(clip);
			}
			current_animation = clip;
			return true;
		}

		private bool InScene
		{
			get { return DomeSceneCore.Instance.eSceneType == ESceneType.EScene; }
		}

		public void PlayIdle(bool force, float speed = 1f)
		{
			// 放技能或死亡时不回待机
			if (current_action != null || unit.IsDead)
			{
				return;
			}
			PlayClip(AnimationName.IDLE(InScene, unit.HasMount, unit.HasWing, unit.uType != EUnitType.EPlayer), 0.2f, WrapMode.Loop, speed, force);
			if (unit.HasMount)
			{
				unit.Mount.PlayIdle();
			}
		}

		// flag > 0 指定第几套跑步动画 (paobu1, paobu2), fade < 0 用默认的过渡时间
		public void PlayMove(int flag, float fade, bool walk, float speed, bool force)
		{
			if (current_action != null || unit.IsDead)
			{
				return;
			}
			string name;
			if (walk)
			{
				name = unit.HasMount ? AnimationName.ANIMATION_MOUNT_WALK : AnimationName.ANIMATION_WALK;
			}
			else if (flag > 0 && !unit.HasMount && !unit.HasWing)
			{
				// A numbered run clip is used only on foot and without wings; mounted or winged
				// units fall through to the default move clip.
				name = "paobu" + flag;
			}
			else
			{
				name = AnimationName.MOVE(InScene, unit.HasMount, unit.HasWing, unit.uType == EUnitType.EPlayer);
			}
			PlayClip(name, fade < 0 ? 0.2f : fade, WrapMode.Loop, speed, force);
			if (unit.HasMount)
			{
				// The mount is given the inverse of speed (speed 2 gives 0.5), or 1 when speed is
				// zero or below.
				unit.Mount.PlayMove(speed > 0 ? 1f / speed : 1f);
			}
		}

		// 播放后停在最后一帧 (技能动作, 宝箱打开)
		public void PlayAnimation(string name, float fade, bool loop, float speed)
		{
			if (unit.HasMount)
			{
				name = AnimationName.MOUNT_ANIMATION_NAME(name);
			}
			// ClampForever holds the last frame. force restarts the clip even if it is already
			// playing.
			PlayClip(name, fade, loop ? WrapMode.Loop : WrapMode.ClampForever, speed, true);
		}

		// 播放一段动画, 播完回调 (没有回调则回到待机); 模型没有这个动画时返回 false
		public bool PlaySpecifiedAnimation(string name, float fade, bool loop, float speed, OnAnimationEndDelegate on_end)
		{
			if (!PlayClip(name, fade, loop ? WrapMode.Loop : WrapMode.Once, speed, true))
			{
				return false;
			}
			if (!loop)
			{
				// The end time is the clip length divided by speed, with speed floored at 0.01: a
				// 2 s clip at speed 2 ends 1 s from now. Looping clips set no end, so their
				// callback never runs.
				fSpecifiedEnd = Time.time + animation[current_animation].length / Mathf.Max(speed, 0.01f);
				onSpecifiedEnd = on_end;
			}
			return true;
		}

		// 停在 name 的 normalized_time 处 (如 BOSS 出场前倒地)
		public void FreezeAnimation(string name, float normalized_time)
		{
			// Speed 0 holds the pose at normalized_time; 0.5 shows the clip's midpoint.
			if (PlayClip(name, 0f, WrapMode.ClampForever, 0f, true))
			{
				animation[current_animation].normalizedTime = normalized_time;
			}
		}

		// 冰冻时动画停住
		public void SetFrozen(bool frozen)
		{
			isFrozen = frozen;
			if (current_animation != null && animation != null)
			{
				// Unfreezing restores the speed last passed to PlayClip.
				animation[current_animation].speed = frozen ? 0f : fAnimSpeed;
			}
		}

		// 根节点的层同步到所有子节点
		public void ResetBaseLayer()
		{
			Layers.SetLayer(unit.BaseGameObject, unit.BaseGameObject.layer);
		}

		// 打断指定动画, 回到待机; 正在出的招不打断, 再出招在它后面排队 (连击)
		public void ResetStatus()
		{
			if (unit.AttackQueue && unit.AttackQueue.IsPlaying)
			{
				return;
			}
			if (unit.AttackQueue)
			{
				unit.AttackQueue.Clear();
			}
			current_action = null;
			fSpecifiedEnd = -1f;
			onSpecifiedEnd = null;
			PlayClip(AnimationName.IDLE(InScene, unit.HasMount, unit.HasWing, unit.uType != EUnitType.EPlayer), 0.2f, WrapMode.Loop, 1f, true);
		}

		public void PlayDie(FrameDeathSync death)
		{
			if (unit.AttackQueue)
			{
				unit.AttackQueue.Clear();
			}
			current_action = null;
			// Every shift and the position movement are stopped before the fall clip starts, so no
			// displacement continues after death.
			foreach (ShiftImplement shift in shifts)
			{
				shift.stop();
			}
			shifts.Clear();
			unit.Position.Stop(null);
			PlayClip("daodi", 0.1f, WrapMode.ClampForever, 1f, true);
			if (VisualManager.Instance != null)
			{
				// iSmallType 1 selects the critical death visual; any other value selects the
				// normal one.
				VisualManager.Instance.PlayEffectBundle(unit.Transform, bones, death.iSmallType == 1 ? unit.iCritDeathVisual : unit.iNormalDeathVisual, VisualType.EOther, unit.RealScale);
			}
		}

		// 被命中后的位移 (击退, 抓取...)
		public void PlayShift(Hit hit, Vector3 hit_pos, Vector3 dst_pos, DomeUnitCore attacker)
		{
			if (hit == null || hit.shift == null || unit.IsDead)
			{
				return;
			}
			ShiftImplement shift = hit.shift.CreateImplemention(unit, attacker, dst_pos);
			// A shift that is already done when created is ignored, so it neither stands the unit
			// by nor pauses its AI.
			if (shift.isDone)
			{
				return;
			}
			unit.StandBy();
			// The AI is paused for the shift's duration, so it issues no moves while the unit is
			// being displaced.
			unit.TriggerAiPause(hit.shift.time);
			shift.start();
			shifts.Add(shift);
		}

		public void Updated(DomeSceneCore scene)
		{
			// 推进 Fabric: 到期的动作与事务在这里结束
			unit.GetAffairState(scene.iCurrSelfFrameNumber);

			// Runs backwards so RemoveAt does not skip entries. The bound check covers the list
			// shrinking by more than one during a doUpdate call.
			for (int i = shifts.Count - 1; i >= 0; i--)
			{
				if (i < shifts.Count && shifts[i].doUpdate(Time.deltaTime))
				{
					shifts.RemoveAt(i);
				}
			}

			// The end waits while the unit is frozen and fires only once. Both fields are cleared
			// before the call, so a callback that starts another specified animation keeps its new
			// values.
			if (fSpecifiedEnd >= 0 && Time.time >= fSpecifiedEnd && !isFrozen)
			{
				fSpecifiedEnd = -1f;
				OnAnimationEndDelegate on_end = onSpecifiedEnd;
				onSpecifiedEnd = null;
				if (on_end != null)
				{
					on_end(unit, current_animation);
				}
				else
				{
					PlayIdle(true);
				}
			}
		}
	}
}
