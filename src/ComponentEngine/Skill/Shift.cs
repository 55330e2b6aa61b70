/*
 * Describes forced or self movement during skills. Each BaseShift row works out a destination
 * through TargetPos, and CreateImplemention builds the moving implementation toward it. PushPos
 * turns a local distance into a horizontal push away from the attacker. CurveHelper returns the
 * displacement since its last read along a parabolic hop, and QuadBez evaluates a quadratic Bezier
 * for bullet arcs.
 */
using UnityEngine;

namespace ComponentEngine
{
	// 位移数据 (技能表的一行), time 为位移用时(秒)
	public abstract class BaseShift
	{
		public float time;

		public abstract ShiftImplement CreateImplemention(DomeUnitCore unit, DomeUnitCore attacker, Vector3 target_pos);

		// 被 attacker 命中时的终点 (FrameShiftSync.dst_pos, 交给 CreateImplemention)
		public virtual Vector3 TargetPos(DomeUnitCore unit, DomeUnitCore attacker)
		{
			// The default destination is the unit's current position, meaning no movement.
			return unit.Transform.position;
		}

		// 背离攻击者的方向下的水平位移
		protected static Vector3 PushPos(DomeUnitCore unit, DomeUnitCore attacker, Vector3 distance)
		{
			Vector3 dir = unit.Transform.position - attacker.Transform.position;
			dir.y = 0;
			// When the two units overlap horizontally, the attacker's facing is used instead. For
			// example, with the attacker at the origin, the unit at (0,0,2) and distance (0,_,3),
			// the unit lands at (0,0,5).
			Quaternion rot = dir.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(dir) : attacker.Transform.rotation;
			return unit.Transform.position + rot * new Vector3(distance.x, 0, distance.z);
		}
	}

	// 固定位移: distance.x/z 为水平位移 (自身位移按自身朝向, 受击位移按背离攻击者的方向), distance.y 为弧线高度
	public class FixedShift : BaseShift
	{
		public Vector3 distance;

		public override ShiftImplement CreateImplemention(DomeUnitCore unit, DomeUnitCore attacker, Vector3 target_pos)
		{
			return new FixedShiftImplement(this, unit, target_pos);
		}

		public override Vector3 TargetPos(DomeUnitCore unit, DomeUnitCore attacker)
		{
			return PushPos(unit, attacker, distance);
		}
	}

	// 抓取: 把单位拉到攻击者身前
	public class GrabShift : BaseShift
	{
		public override ShiftImplement CreateImplemention(DomeUnitCore unit, DomeUnitCore attacker, Vector3 target_pos)
		{
			return new GrabShiftImplement(this, unit, target_pos);
		}

		public override Vector3 TargetPos(DomeUnitCore unit, DomeUnitCore attacker)
		{
			// The unit ends up touching the attacker along the line between them, at the sum of
			// both controller radii. A unit at the same spot gives a zero direction and therefore
			// the attacker's own position.
			Vector3 dir = (unit.Transform.position - attacker.Transform.position).normalized;
			return attacker.Transform.position + dir * (attacker.Controller.radius + unit.Controller.radius);
		}
	}

	// 推动: 随攻击者当前动作的位移一起移动
	public class ShoveShift : BaseShift
	{
		public override ShiftImplement CreateImplemention(DomeUnitCore unit, DomeUnitCore attacker, Vector3 target_pos)
		{
			return new ShoveShiftImplement(this, unit, attacker, target_pos);
		}

		// 攻击者当前动作剩下的位移
		public override Vector3 TargetPos(DomeUnitCore unit, DomeUnitCore attacker)
		{
			ActionHelper a = attacker.Action ? attacker.Action.current_action : null;
			// No current action, or an action with an empty displacement window, means no shove.
			if (a == null || a.action.offset_e <= a.action.offset_s)
			{
				return unit.Transform.position;
			}
			// This is the fraction of the action's offset still to come. With a window from 0.2 to
			// 0.6 s and 0.3 s elapsed, progress is 0.25 and left is 0.75.
			float left = 1f - Mathf.Clamp01((Time.time - a.start_time - a.action.offset_s) / (a.action.offset_e - a.action.offset_s));
			return unit.Transform.position + attacker.Transform.TransformDirection(a.action.offset) * left;
		}
	}

	// 记录出发点后位移 (之后由 ReplayPositionShift 回到记录点)
	public class RecordPositionShift : BaseShift
	{
		public Vector3 distance;

		public override ShiftImplement CreateImplemention(DomeUnitCore unit, DomeUnitCore attacker, Vector3 target_pos)
		{
			return new RecordPositionShiftImplement(this, unit, target_pos);
		}

		public override Vector3 TargetPos(DomeUnitCore unit, DomeUnitCore attacker)
		{
			return PushPos(unit, attacker, distance);
		}
	}

	public class ReplayPositionShift : BaseShift
	{
		public override ShiftImplement CreateImplemention(DomeUnitCore unit, DomeUnitCore attacker, Vector3 target_pos)
		{
			return new ReplayPositionShiftImplement(this, unit, target_pos);
		}
	}

	// 从 start 到 end 的弧线(最高 height), 每次取 Velocity 得到上次取值以来的位移
	public class CurveHelper
	{
		private float start_time;
		private float total_time;
		private float height;
		private Vector3 start_pos;
		private Vector3 end_pos;
		private Vector3 last_pos;

		public CurveHelper(float start_time, float total_time, Vector3 start_pos, Vector3 end_pos, float height)
		{
			this.start_time = start_time;
			this.total_time = total_time;
			this.start_pos = start_pos;
			this.end_pos = end_pos;
			this.height = height;
			last_pos = start_pos;
		}

		public Vector3 Velocity
		{
			get
			{
				// A zero total time jumps straight to the end. The vertical term 4h·t(1-t) peaks
				// at exactly height when t is 0.5.
				float t = total_time > 0 ? Mathf.Clamp01((Time.time - start_time) / total_time) : 1f;
				Vector3 pos = Vector3.Lerp(start_pos, end_pos, t) + Vector3.up * (4f * height * t * (1f - t));
				// Returns the change since the previous read, so a second read in the same frame
				// gives zero; each caller should read once per step.
				Vector3 v = pos - last_pos;
				last_pos = pos;
				return v;
			}
		}

		public bool IsDone
		{
			get { return Time.time - start_time >= total_time; }
		}
	}

	// 二次贝塞尔曲线 (子弹的抛物轨迹)
	public class QuadBez
	{
		private Vector3 st;
		private Vector3 en;
		private Vector3 ctrl;

		public QuadBez(Vector3 st, Vector3 en, Vector3 ctrl)
		{
			this.st = st;
			this.en = en;
			this.ctrl = ctrl;
		}

		public Vector3 Interp(float t)
		{
			float d = 1f - t;
			// At t 0.5 the point is a quarter of the start, half of the control point and a
			// quarter of the end.
			return d * d * st + 2f * d * t * ctrl + t * t * en;
		}
	}
}
