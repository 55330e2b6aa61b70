/*
 * Absorbs part of the damage aimed at its owner through CheckShield, which changes the damage in
 * place. A fixed-value shield holds a pool computed from the formula at construction and refilled
 * by overlay, and it ends once the pool is used up. A permanent shield subtracts a formula result
 * from every hit and never runs out. Any other shield type leaves damage untouched, and a
 * non-empty target-type list limits which attackers the shield applies to.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ComponentEngine
{
    public sealed class ShieldElemImplement : ElemImplement
    {
        private string formula;

        private float time;

        private float start_time;

        private uint iBeginFrameo;

        private ShieldType type;

        private int iFixedValue;

        private List<int> work_target_type = new List<int>();

        public ShieldElemImplement(ShieldElem shieldElem, DomeUnitCore unit, uint begin_frameo)
        {
            this.elem_data = shieldElem;
            this.formula = shieldElem.formual;
            this.unit = unit;
            this.iBeginFrameo = begin_frameo;
            this.time = shieldElem.time;
            this.type = shieldElem.type;
            this.work_target_type = new List<int>(shieldElem.work_target_type);
            // The pool is evaluated with the owner as both attacker and target and 0 as the last
            // formula input, and it is at least 1.
            if (this.type == ShieldType.EFixedValue)
            {
                this.iFixedValue = Mathf.Max(1, Convert.ToInt32(FightManager.CalculatorValue(this.formula, unit, unit, null, null, 0)));
            }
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
                return ((ShieldElem)this.elem_data)._tex_id;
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

        public void CheckShield(ref int final_damage, DomeUnitCore attack)
        {
            if (this.work_target_type.Count > 0 && !this.work_target_type.Contains(attack.iSmallType))
            {
                return;
            }
            ShieldType shieldType = this.type;
            if (shieldType != ShieldType.EFixedValue)
            {
                if (shieldType != ShieldType.EPermanent)
                {
                    return;
                }
                // In permanent mode the formula receives final_damage as input. Damage 100 with a
                // result of 30 becomes 70, and a result of 150 would give -50, which is clamped to
                // 0.
                final_damage -= Convert.ToInt32(FightManager.CalculatorValue(this.formula, attack, this.unit, null, null, final_damage));
                if (final_damage < 0)
                {
                    final_damage = 0;
                }
            }
            else if (this.iFixedValue > final_damage)
            {
                // A pool of 50 against 30 damage drops to 20 and absorbs the whole hit.
                this.iFixedValue -= final_damage;
                final_damage = 0;
            }
            else
            {
                // A pool of 20 against 30 damage lets 10 through, empties the pool and ends the
                // shield. A pool equal to the hit also lands here, absorbing all of it and ending
                // the shield.
                final_damage -= this.iFixedValue;
                this.iFixedValue = 0;
                base.IsDone = true;
            }
        }

        /// <summary>
        /// Re-applying replaces the remaining pool with a freshly computed full value rather than
        /// adding to it.
        /// </summary>
        public override void overlay(object[] parms)
        {
            if (this.type == ShieldType.EFixedValue)
            {
                this.iFixedValue = Mathf.Max(1, Convert.ToInt32(FightManager.CalculatorValue(this.formula, this.unit, this.unit, null, null, 0)));
            }
        }

        public override bool reset()
        {
            return this.time != -1f;
        }
    }
}
