/*
 * Returns a unit to the position most recently saved by a record shift. It pops that position from
 * unit.Action.shift_stacked_positions at construction and follows a CurveHelper from the current
 * position back to it. Each replay consumes one entry, so it depends on a matching record shift
 * having run earlier.
 */
using System;
using UnityEngine;

namespace ComponentEngine
{
    public class ReplayPositionShiftImplement : ShiftImplement
    {
        protected CurveHelper curve;

        protected Vector4 target_pos;

        protected bool running = false;

        protected bool is_done = false;

        public ReplayPositionShiftImplement(ReplayPositionShift shift_data, DomeUnitCore unit)
        {
            this.shift_data = shift_data;
            this.unit = unit;
            // x, y and z hold the saved position, and w holds the saved curve value.
            target_pos = unit.Action.shift_stacked_positions.Pop();
        }

        public ReplayPositionShiftImplement(ReplayPositionShift shift_data, DomeUnitCore unit, Vector3 target_pos)
        {
            this.shift_data = shift_data;
            this.unit = unit;
            this.target_pos = unit.Action.shift_stacked_positions.Pop();
        }

        public override Vector3 target
        {
            // Unity converts the Vector4 to a Vector3 by dropping w.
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
            // target_pos converts to a Vector3 for the end point, and its w supplies the same
            // curve value the record shift used.
            curve = new CurveHelper(Time.time, shift_data.time, unit.Transform.position, target_pos, target_pos.w);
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
                if (unit.BaseGameObject && unit.BaseGameObject.activeSelf)
                    unit.Controller.Move(new Vector3(target_pos.x, target_pos.y, target_pos.z) - unit.Transform.position);

                onFinish();

                stop();
                is_done = true;
            }
            return is_done;
        }
    }
}
