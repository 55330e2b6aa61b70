/*
 * Moves a unit over shift_data.time from where it stands to a wall- and ground-corrected target,
 * following a CurveHelper built at start. Each doUpdate moves the unit by the curve's velocity.
 * When the curve reports done, the unit is moved by the remaining offset, the end callbacks fire
 * and the shift stops.
 */
using UnityEngine;

namespace ComponentEngine
{
    public class FixedShiftImplement : ShiftImplement
    {
        protected CurveHelper curve;

        protected Vector3 target_pos;

        protected bool running = false;

        protected bool is_done = false;

        public FixedShiftImplement(FixedShift shift_data, DomeUnitCore unit)
        {
            this.shift_data = shift_data;
            this.unit = unit;
            // The configured x and z distance is turned from the unit's local axes into world
            // space and added to its position. distance.y is not part of the target and goes to
            // CurveHelper in start instead.
            target_pos = calcTargetPosition(unit.Transform.position, unit.Transform.TransformDirection(new Vector3(shift_data.distance.x, 0, shift_data.distance.z)) + unit.Transform.position);
        }

        public FixedShiftImplement(FixedShift shift_data, DomeUnitCore unit, Vector3 target_pos)
        {
            this.shift_data = shift_data;
            this.unit = unit;
            this.target_pos = calcTargetPosition(unit.Transform.position, target_pos);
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
            // Built here rather than in the constructor, so the curve starts from where the unit
            // stands when the shift starts. doUpdate does nothing until this has run.
            curve = new CurveHelper(Time.time, shift_data.time, unit.Transform.position, target_pos, ((FixedShift)shift_data).distance.y);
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

            if (unit.BaseGameObject && unit.BaseGameObject.activeSelf)
                unit.Controller.Move(curve.Velocity);

            if (curve.IsDone)
            {
                // Closes any gap the curve left, so the unit ends at target_pos.
                if (unit.BaseGameObject && unit.BaseGameObject.activeSelf)
                    unit.Controller.Move(target_pos - unit.Transform.position);

                // onFinish runs before is_done is set, so callbacks that read isDone still see
                // false.
                onFinish();

                stop();
                is_done = true;
            }
            return is_done;
        }
    }
}
