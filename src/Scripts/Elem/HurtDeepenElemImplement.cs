/*
 * A timed element that may deal an extra formula-based hit to the target each time its owner's
 * attack triggers it. check applies its filters in order: trigger type, skill list, target type,
 * and then a per-mille chance. Only after all four pass does it evaluate the formula and lower the
 * target's current HP. A time of -1 keeps the element alive until something else ends it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ComponentEngine
{
    public sealed class HurtDeepenElemImplement : ElemImplement
    {
        private float time;

        private float start_time;

        private uint iBeginFrameo;

        private int rate;

        private string formula;

        private List<int> work_skills;

        private List<int> work_targets;

        /// <summary>
        /// The skill and target lists are copied, so later edits to the element data do not change
        /// this instance.
        /// </summary>
        public HurtDeepenElemImplement(HurtDeepenElem hurtDeepenElem, DomeUnitCore unit, uint begin_frameo)
        {
            this.elem_data = hurtDeepenElem;
            this.unit = unit;
            this.iBeginFrameo = begin_frameo;
            this.formula = hurtDeepenElem.formula;
            this.rate = hurtDeepenElem.rate_value;
            this.work_skills = new List<int>(hurtDeepenElem.work_skills_type);
            this.work_targets = new List<int>(hurtDeepenElem.work_target_type);
            this.time = hurtDeepenElem.time;
        }

        public override float Duration
        {
            get
            {
                return this.time;
            }
        }

        public override int TexId
        {
            get
            {
                return ((HurtDeepenElem)this.elem_data)._tex_id;
            }
        }

        public override void start()
        {
            this.start_time = Time.time;
            PlayVisualEffect();
        }

        public override bool update(float delta)
        {
            // A time of -1 marks an element with no time limit, so update never reports it
            // finished.
            if (this.time == -1f)
            {
                return false;
            }
            if (Time.time - this.start_time > this.time)
            {
                return true;
            }
            return false;
        }

        public override void check(ElemTriggerType type, DomeUnitCore attack, DomeUnitCore target, object[] parms)
        {
            if (type != ElemTriggerType.EAttack)
            {
                return;
            }
            // An empty list means every skill qualifies; otherwise parms[1], unboxed as an int,
            // must be in the list.
            if (this.work_skills.Count > 0 && !this.work_skills.Contains((int)parms[1]))
            {
                return;
            }
            if (this.work_targets.Count > 0 && !this.work_targets.Contains(target.iSmallType))
            {
                return;
            }
            // rate is in thousandths: 250 gives 0.25, so the hit goes through when Random.value is
            // at most 0.25, and 1000 or more always passes.
            if (UnityEngine.Random.value > this.rate * 0.001f)
            {
                return;
            }
            // parms[0] is passed to the formula, and the result is raised to at least 1, so the
            // extra hit always removes some HP.
            int num = Mathf.Max(1, Convert.ToInt32(FightManager.CalculatorValue(this.formula, attack, target, null, null, (int)parms[0])));
            target.CombatPart.ChangeAttribute(EnumAttrType.iCurrHp, -num, false);
            // The damage prompt is queued on this element's owner, while the HP change was applied
            // to target.
            DomeSceneCore.Instance.AppendUnitPromptMsg(this.unit, new CombatPromptMsg(Mathf.Abs(num), attack.uType, 0, false, true));
        }

        public override bool reset()
        {
            return false;
        }
    }
}
