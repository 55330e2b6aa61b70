/*
 * Pushes a unit along with the attacker's current action, moving it by the action's offset at the
 * pace of that action's offset window, so the push ends when the attacker's own displacement ends.
 * The first constructor derives the distance and progress from the attacker's action. The second
 * takes a target and spreads the move over the remaining window time. Movement only happens while
 * time_line is positive.
 */
using System;
using UnityEngine;

namespace ComponentEngine
{
    public class ShoveShiftImplement : ShiftImplement
    {
        protected DomeUnitCore attacker;

        protected Vector3 target_pos;

        protected Vector3 move_distance;

        protected float time_line;

        protected float total_time;

        protected bool running = false;

        protected bool is_done = false;

        public ShoveShiftImplement(ShoveShift shift_data, DomeUnitCore unit, DomeUnitCore attacker)
        {
            if (!attacker || !unit)
            {
                is_done = true;
                return;
            }

            this.shift_data = shift_data;
            this.unit = unit;
            this.attacker = attacker;
            // Length of the offset window; for example, offset_s 0.2 and offset_e 1.2 give 1.
            total_time = attacker.Action.current_action.action.offset_e - attacker.Action.current_action.action.offset_s;
            // How far the attacker already is into the window; the value is negative while the
            // action has not yet reached offset_s.
            time_line = Time.time - attacker.Action.current_action.start_time - attacker.Action.current_action.action.offset_s;
            move_distance = attacker.Transform.TransformDirection(attacker.Action.current_action.action.offset);
            // Only the remaining share of the push is kept: an offset of 4 forward, a window of 1
            // and a time_line of 0.25 give a target 3 ahead.
            target_pos = unit.Transform.position + move_distance * (1 - time_line / total_time);
        }

        public ShoveShiftImplement(ShoveShift shift_data, DomeUnitCore unit, DomeUnitCore attacker, Vector3 target_pos)
        {
            if (!attacker || !unit)
            {
                is_done = true;
                return;
            }

            this.shift_data = shift_data;
            this.unit = unit;
            this.attacker = attacker;
            // Here the window end is measured from now: offset_e 1.2, offset_s 0.2 and 0.45
            // seconds since the action started give 0.55, while time_line starts at 0.
            total_time = attacker.Action.current_action.action.offset_e - attacker.Action.current_action.action.offset_s - (Time.time - attacker.Action.current_action.start_time);
            this.target_pos = target_pos;
            move_distance = target_pos - unit.Transform.position;
        }

        public override Vector3 target
        {
            get { return target_pos; }
        }

        public override bool isDone
        {
            get
            {
                return is_done;
            }
        }

        public override void start()
        {
            running = true;
            if (unit.iRealId == DomeSceneCore.Instance.LocalPlayerId)
                DomeSceneCore.Instance.CheckCondition(EConditionType.EShiftTimeLessThan, null);
        }

        public override void stop()
        {
            running = false;
        }

        public override bool doUpdate(float delta)
        {
            if (!running) return is_done;
            // Clips the last step: total 1, time_line 0.95 and delta 0.1 give a delta of 0.05 and
            // end the shift.
            if (time_line + delta > total_time)
            {
                delta = total_time - time_line;
                is_done = true;
            }
            else
            {
                time_line += delta;
            }

            // The speed is the full offset over the window length, so 4 over 1 second moves 0.4
            // per 0.1-second step.
            if (time_line > 0 && unit.BaseGameObject && unit.BaseGameObject.activeSelf)
                unit.Controller.Move(move_distance / total_time * delta);

            if (is_done)
            {
                // Snaps to target_pos, covering any gap left by blocked moves or by steps skipped
                // while time_line was not positive.
                if (unit.BaseGameObject && unit.BaseGameObject.activeSelf)
                    unit.Controller.Move(target_pos - unit.Transform.position);

                onFinish();

                stop();
            }
            return is_done;
        }
    }
}
