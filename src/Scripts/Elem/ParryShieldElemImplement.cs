/*
 * A counter element that answers hits on its owner. When a hurt trigger passes the chance and
 * skill checks, it deals formula-based damage back to the attacker, shows the number over the
 * attacker and raises the attacker's hatred toward the unit that was hit. A count of -1 allows
 * unlimited triggers; otherwise the element marks itself done after its last allowed use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ComponentEngine
{
    public sealed class ParryShieldElemImplement : ElemImplement
    {
        private string formula;

        private int curr_count;

        private int max_count = 1;

        private int rate;

        private List<int> work_skills;

        private float time;

        private float start_time;

        private uint iBeginFrameo;

        public ParryShieldElemImplement(ParryShieldElem parryshieldElem, DomeUnitCore unit, uint begin_frameo)
        {
            this.elem_data = parryshieldElem;
            this.unit = unit;
            this.iBeginFrameo = begin_frameo;
            this.time = parryshieldElem.time;
            this.max_count = parryshieldElem.count;
            this.rate = parryshieldElem.rate;
            this.work_skills = new List<int>(parryshieldElem.work_skills);
            this.formula = parryshieldElem.formula;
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
                return ((ParryShieldElem)this.elem_data)._tex_id;
            }
        }

        public override void start()
        {
            this.start_time = Time.time;
            PlayVisualEffect();
        }

        public override bool update(float delta)
        {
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
            if (type != ElemTriggerType.EHurt)
            {
                return;
            }
            // The per-mille chance is rolled before the skill filter, so a rate of 500 passes when
            // Random.value is at most 0.5.
            if (UnityEngine.Random.value > this.rate * 0.001f)
            {
                return;
            }
            if (this.work_skills.Count > 0 && !this.work_skills.Contains((int)parms[1]))
            {
                return;
            }
            // With count 3, the third passing trigger makes curr_count 3 and sets IsDone, and that
            // trigger still reflects its damage.
            if (this.max_count != -1)
            {
                this.curr_count++;
                base.IsDone = (this.max_count <= this.curr_count);
            }
            // The formula sees the attacker and this element's owner plus parms[0], and the result
            // is at least 1.
            int num = Mathf.Max(1, Convert.ToInt32(FightManager.CalculatorValue(this.formula, attack, this.unit, null, null, (int)parms[0])));
            attack.CombatPart.ChangeAttribute(EnumAttrType.iCurrHp, -num, false);
            DomeSceneCore.Instance.AppendUnitPromptMsg(attack, new CombatPromptMsg(num, target.uType, 0, false, true));
            if (attack.AI != null)
            {
                // Hatred rises by the reflected amount and is aimed at target, the unit that was
                // hit.
                attack.AI.ModifyHatred(target, num);
            }
        }

        /// <summary>
        /// Reports true for timed instances and false for those whose time is -1.
        /// </summary>
        public override bool reset()
        {
            return this.time != -1f;
        }
    }
}
