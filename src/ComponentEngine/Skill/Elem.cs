/*
 * Defines status effects. BaseElem subclasses are data rows whose CreateImplemention builds the
 * matching ElemImplement for the target unit and stamps it with the row's baseid. An ElemImplement
 * runs start once, then update until update returns true, then finish. overlay is called on
 * stacking, check on attack or hurt triggers, and reset on death or leaving combat.
 * HurtBuffElemImplement serves both damage and cure over time: it changes current HP on a fixed
 * interval and reports each tick as a combat prompt.
 */
using UnityEngine;

namespace ComponentEngine
{
	public enum ElemTriggerType
	{
		EAttack = 1,	// 攻击别人时, parms: {伤害, 技能id}
		EHurt = 2,		// 被攻击时, parms: {伤害, 技能id}
	}

	public enum ShieldType
	{
		EFixedValue = 1,	// 吸收固定值, 吸收完消失
		EPermanent = 2,		// 每次减免公式值
	}

	public delegate void OnElemModify(ElemImplement elem, bool add);

	// 效果实例: 挂在单位的 CombatPart 上, 由 BaseElem.CreateImplemention 生成
	public abstract class ElemImplement
	{
		public BaseElem elem_data;
		public DomeUnitCore unit;			// 效果所在的单位
		public int iAffairRefid;
		public object[] overlay_parms;
		protected int overlay_time;
		private bool is_done;
		/// <summary>
		/// Handle of the effect started by PlayVisualEffect; finish stops and clears it, so a
		/// second finish does nothing.
		/// </summary>
		private VisualHelper visual;

		public virtual float Duration
		{
			get { return elem_data.time; }
		}

		public virtual int TexId
		{
			get { return elem_data._tex_id; }
		}

		public bool IsDone
		{
			get { return is_done; }
			protected set { is_done = value; }
		}

		// 叠加次数
		public int OverlayTime
		{
			get { return overlay_time; }
		}

		public virtual void start()
		{
			PlayVisualEffect();
		}

		// 返回 true 表示结束
		public virtual bool update(float delta)
		{
			// The base effect never ends by itself; subclasses decide when it ends.
			return false;
		}

		public virtual void finish()
		{
			if (visual != null)
			{
				VisualManager.Instance.StopVisualEffect(visual);
			}
			visual = null;
		}

		// 死亡或脱战时: 返回 true 表示移除
		public virtual bool reset()
		{
			// By default every effect is removed on death or on leaving combat.
			return true;
		}

		public virtual void check(ElemTriggerType type, DomeUnitCore attack, DomeUnitCore target, object[] parms)
		{
		}

		public virtual void overlay(object[] parms)
		{
			// Stacking only counts up here; HurtBuff also restarts its duration.
			overlay_time++;
		}

		protected void PlayVisualEffect()
		{
			// Plays on the bone named by the visual's binding, passing a null binding when the
			// bundle has no visual. The sound is played on the unit's root object.
			EffectBundle eb = elem_data.effect;
			if (eb == null || !unit)
			{
				return;
			}
			visual = VisualManager.Instance.PlayVisualEffect(null, SkillHelper.GetBone(unit, eb.visual != null ? eb.visual.binding : null), eb.visual, VisualType.EOther, unit.RealScale);
			if (eb.sound != null && unit.BaseGameObject)
			{
				VisualManager.Instance.PlaySoundEffect(unit.BaseGameObject, eb.sound);
			}
		}

		public static implicit operator bool(ElemImplement elem)
		{
			// Lets calling code write if (elem) as a null check.
			return !ReferenceEquals(elem, null);
		}
	}

	// 持续伤害/治疗: 每 interval 秒改变一次 iValue 的血量 (伤害为负, 治疗为正)
	public class HurtBuffElemImplement : ElemImplement
	{
		public int iValue;
		private float interval;
		private float start_time;
		private float next_time;

		public HurtBuffElemImplement(BaseElem elem, DomeUnitCore unit, float interval)
		{
			this.elem_data = elem;
			this.unit = unit;
			this.interval = interval;
		}

		public override void start()
		{
			start_time = Time.time;
			next_time = start_time + interval;
			PlayVisualEffect();
		}

		public override bool update(float delta)
		{
			// A tick needs a positive interval, a nonzero value, the due time reached and a combat
			// part on the unit. next_time advances one interval per tick, so after a long frame
			// the missed ticks catch up one per update rather than all at once.
			if (interval > 0 && iValue != 0 && Time.time >= next_time && unit.CombatPart)
			{
				next_time += interval;
				unit.CombatPart.ChangeAttribute(EnumAttrType.iCurrHp, iValue);
				// The prompt shows the magnitude and flags damage when the value is negative.
				DomeSceneCore.Instance.AppendUnitPromptMsg(unit, new CombatPromptMsg(Mathf.Abs(iValue), unit.uType, 0, false, iValue < 0));
			}
			// A time of -1 means no end. Otherwise, with time 5 and interval 1, the effect ticks
			// near 1, 2, 3, 4 and 5 seconds and ends on the first update more than 5 seconds after
			// start.
			return elem_data.time != -1f && Time.time - start_time > elem_data.time;
		}

		public override void overlay(object[] parms)
		{
			base.overlay(parms);
			// Restarting the duration leaves next_time alone, so stacking does not change the tick
			// rhythm.
			start_time = Time.time;
		}
	}

	public sealed class CureBuffElemImplement : HurtBuffElemImplement
	{
		/// <summary>
		/// Reuses the timed HP change with the cure row's interval; the sign of iValue decides
		/// whether HP goes up or down.
		/// </summary>
		public CureBuffElemImplement(CureBuffElem elem, DomeUnitCore unit) : base(elem, unit, elem.interval)
		{
		}
	}

	// 效果数据 (技能表的一行), time 秒, -1 为永久
	public abstract class BaseElem
	{
		public int baseid;
		public float time;
		public int _tex_id;				// 状态图标
		public EffectBundle effect;		// 挂在单位身上的特效

		public ElemImplement CreateImplemention(uint begin_frameo, DomeUnitCore attacker, DomeUnitCore target, SkillHelper skill = null, Bullet bullet = null)
		{
			// Without a target no effect is created and null is returned, so callers must check.
			if (!target)
			{
				return null;
			}
			// Each subclass chooses the implementation type; the refid is stamped here so every
			// effect records the row it came from.
			ElemImplement impl = Create(begin_frameo, target);
			impl.iAffairRefid = baseid;
			return impl;
		}

		protected abstract ElemImplement Create(uint begin_frameo, DomeUnitCore target);
	}

	// 冰冻, 定身, 沉默: 给单位挂上对应的 Affair
	public class FreezeElem : BaseElem
	{
		public int respect_group;
		public int squeeze_group;

		protected override ElemImplement Create(uint begin_frameo, DomeUnitCore target)
		{
			return new FreezeElemImplement(begin_frameo, target, this);
		}
	}

	public class EnchainElem : FreezeElem
	{
		protected override ElemImplement Create(uint begin_frameo, DomeUnitCore target)
		{
			return new EnchainElemImplement(begin_frameo, target, this);
		}
	}

	public class SilenceElem : FreezeElem
	{
		protected override ElemImplement Create(uint begin_frameo, DomeUnitCore target)
		{
			return new SilenceElemImplement(begin_frameo, target, this);
		}
	}

	// 分身
	public class BunshinElem : BaseElem
	{
		protected override ElemImplement Create(uint begin_frameo, DomeUnitCore target)
		{
			return new BunshinElemImplement(this, target, begin_frameo);
		}
	}

	// 隐身
	public class InvisableElem : BaseElem
	{
		protected override ElemImplement Create(uint begin_frameo, DomeUnitCore target)
		{
			return new InvisableElemImplement(this, target, begin_frameo);
		}
	}

	// 伤害加深: 攻击时按 rate_value(千分比) 几率追加 formula 伤害
	public class HurtDeepenElem : BaseElem
	{
		public string formula;
		public int rate_value;
		public int[] work_skills_type = new int[0];		// 生效技能, 空为全部
		public int[] work_target_type = new int[0];		// 生效目标 iSmallType, 空为全部

		protected override ElemImplement Create(uint begin_frameo, DomeUnitCore target)
		{
			return new HurtDeepenElemImplement(this, target, begin_frameo);
		}
	}

	// 反伤盾: 被攻击时按 rate(千分比) 几率反弹 formula 伤害, count 次后消失(-1 不限)
	public class ParryShieldElem : BaseElem
	{
		public string formula;
		public int count = 1;
		public int rate;
		public int[] work_skills = new int[0];

		protected override ElemImplement Create(uint begin_frameo, DomeUnitCore target)
		{
			return new ParryShieldElemImplement(this, target, begin_frameo);
		}
	}

	// 护盾
	public class ShieldElem : BaseElem
	{
		public string formual;
		public ShieldType type = ShieldType.EFixedValue;
		public int[] work_target_type = new int[0];

		protected override ElemImplement Create(uint begin_frameo, DomeUnitCore target)
		{
			return new ShieldElemImplement(this, target, begin_frameo);
		}
	}

	// 持续伤害: 命中时按 formula 造成伤害, 之后每 interval 秒再造成同样伤害
	public class HurtBuffElem : BaseElem
	{
		public string formula;
		public float interval;

		protected override ElemImplement Create(uint begin_frameo, DomeUnitCore target)
		{
			return new HurtBuffElemImplement(this, target, interval);
		}
	}

	// 持续治疗
	public class CureBuffElem : BaseElem
	{
		public string formula;
		public float interval;

		protected override ElemImplement Create(uint begin_frameo, DomeUnitCore target)
		{
			return new CureBuffElemImplement(this, target);
		}
	}
}
