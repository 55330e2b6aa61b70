/*
 * Pulls a unit in a straight line toward its attacker at constant speed, stopping where the two
 * units' radii touch. The move takes shift_data.time seconds of summed update deltas, and the
 * second constructor takes an explicit target instead of an attacker.
 */
using UnityEngine;

namespace ComponentEngine
{
    public class GrabShiftImplement : ShiftImplement
    {
        protected DomeUnitCore attacker;

        protected Vector3 target_pos;

        protected Vector3 move_distance;

        protected float time_line;

        protected bool running = false;

        protected bool is_done = false;

        public GrabShiftImplement(GrabShift shift_data, DomeUnitCore unit, DomeUnitCore attacker)
        {
            // If either unit is missing, the shift is finished from the start and its fields stay
            // unset.
            if (!attacker || !unit)
            {
                is_done = true;
                return;
            }

            this.shift_data = shift_data;
            this.unit = unit;
            this.attacker = attacker;
            // With the attacker at the origin, the unit at (4,0,0) and both radii 0.5, the target
            // is (1,0,0) and move_distance is (-3,0,0). Any height difference between the units
            // tilts the direction as well.
            target_pos = attacker.Transform.position + (unit.Transform.position - attacker.Transform.position).normalized * ((attacker.Controller.radius + unit.Controller.radius));
            move_distance = target_pos - unit.Transform.position;
        }

        public GrabShiftImplement(GrabShift shift_data, DomeUnitCore unit, Vector3 target_pos)
        {
            this.shift_data = shift_data;
            this.unit = unit;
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
            // The last step is clipped so total time never exceeds shift_data.time. With time 1,
            // time_line 0.9 and delta 0.2, delta becomes 0.1 and the shift finishes.
            if (time_line + delta > shift_data.time)
            {
                delta = shift_data.time - time_line;
                is_done = true;
            }
            else
            {
                time_line += delta;
            }

            if (unit.BaseGameObject && unit.BaseGameObject.activeSelf)
                unit.Controller.Move(move_distance / shift_data.time * delta);

            if (is_done)
            {
                // Snaps to the target in case Move was blocked or rounding left a gap.
                if (unit.BaseGameObject && unit.BaseGameObject.activeSelf)
                    unit.Controller.Move(target_pos - unit.Transform.position);

                onFinish();

                stop();
            }
            return is_done;
        }
    }
}
