/*
 * Base for all shifts. It holds the shift data and the moved unit, defines the start, doUpdate and
 * stop cycle the subclasses follow, fires the end callbacks, and corrects targets against walls
 * and ground.
 */
using System;
using UnityEngine;

namespace ComponentEngine
{
    public abstract class ShiftImplement
    {
        protected BaseShift shift_data;

        protected DomeUnitCore unit;

        public abstract Vector3 target { get; }

        public abstract bool isDone { get; }

        public virtual BaseShift shift { get { return shift_data; } }

        public abstract void start();

        public abstract void stop();

        /// <summary>
        /// Both callbacks are optional; the unit's own callback fires first, then the fight
        /// manager's.
        /// </summary>
        public virtual void onFinish()
        {
            if (unit.Action && unit.Action.OnShiftEnd != null)
                unit.Action.OnShiftEnd(unit);

            if (FightManager.Instance.OnShiftEnd != null)
            {
                FightManager.Instance.OnShiftEnd(unit);
            }
        }

        public abstract bool doUpdate(float delta);

        /// <summary>
        /// Casts a ray from one unit above the start height toward the target, over the horizontal
        /// distance and ignoring dynamic layers; a hit pulls the target back by the unit's radius.
        /// A second ray then goes down up to 100 units to drop the target to the ground. For
        /// example, start (0,0,0), target (10,0,0), a wall at x 6 and radius 0.5 give (5.5,1,0),
        /// and then (5.5,0,0) on the ground.
        /// </summary>
        protected virtual Vector3 calcTargetPosition(Vector3 start_pos, Vector3 target_pos)
        {
            Vector3 target_pos2 = new Vector3(target_pos.x, start_pos.y + 1f, target_pos.z);
            Vector3 start_pos2 = new Vector3(start_pos.x, target_pos2.y, start_pos.z);
            Vector3 dir = (target_pos2 - start_pos2).normalized;
            RaycastHit hit;
            float sqr = (new Vector3(target_pos.x - start_pos.x, 0, target_pos.z - start_pos.z)).sqrMagnitude;

            // Zero horizontal distance skips the wall ray, which would have no direction.
            if (sqr > 0.0f)
            {
                sqr = Mathf.Sqrt(sqr);
                if (Physics.Raycast(start_pos2, dir, out hit, sqr, ~Layers.LAYER_MASK_DYNAMIC))
                {
                    target_pos = hit.point - dir * unit.Controller.radius;
                }
            }

            if (Physics.Raycast(target_pos, Vector3.down, out hit, 100, ~Layers.LAYER_MASK_DYNAMIC))
            {
                target_pos = hit.point;
            }
            return target_pos;
        }
    }
}
