/*
 * Holds skill data and one geometric test. A Skill asset keeps an ordered list of actions, and
 * each action carries timed hits, caster effects and bullet suits. Each hit owns a Collision,
 * whose Contains decides whether a unit of a given radius lies inside its area, measured from a
 * center and rotation. FindEmiter maps an emitter baseid back to its bullet and to the action that
 * owns it.
 */
using System.Collections.Generic;
using UnityEngine;

// 技能表的基础行
public class BaseSkill
{
	public int iId;
	public int smallType;
	public float fColdTime;
}

namespace ComponentEngine
{
	// 技能: 一串动作, 第 0 个和每个点击触发的动作开始一段 (FrameAttackSync.iActionBaseId 从 1 数)
	public class Skill : ScriptableObject
	{
		public int id;
		public float min_range;
		public float max_range = 2f;
		public List<Action> actions = new List<Action>();
		public List<BaseElem> elems = new List<BaseElem>();	// 被动技能常驻的效果

		/// <summary>
		/// Scans actions in index order, then each suit's emitters, and returns the first emitter
		/// whose baseid matches, with that suit's bullet and the owning action index. When nothing
		/// matches it returns null with bullet null and index 0, so callers must test the return
		/// value rather than action_index.
		/// </summary>
		public Emiter FindEmiter(int baseid, out Bullet bullet, out int action_index)
		{
			for (int i = 0; i < actions.Count; i++)
			{
				foreach (BulletSuit suit in actions[i].bullets)
				{
					foreach (Emiter emiter in suit.emiters)
					{
						if (emiter.baseid == baseid)
						{
							bullet = suit.bullet;
							action_index = i;
							return emiter;
						}
					}
				}
			}
			bullet = null;
			action_index = 0;
			return null;
		}
	}

	// 技能中的一个动作
	public class Action
	{
		public string animation;
		public float speed = 1f;				// 动画速度
		public float time;						// 时长(秒)
		public EnumTriggerMode triger_mode;
		public bool can_skip;					// 收招, 可被下一段打断, 不计入同步时长
		public Vector3 offset;					// 自身位移(本地坐标), 在 offset_s..offset_e 秒内走完
		public float offset_s;
		public float offset_e;
		public string hide_bone;				// 动作中隐藏的骨骼
		public float hide_bone_start;
		public float hide_bone_time;
		public List<EffectBundle> effects = new List<EffectBundle>();	// 施法者身上的特效
		public List<Hit> hits = new List<Hit>();
		public List<BulletSuit> bullets = new List<BulletSuit>();
	}

	// 一次命中判定
	public class Hit
	{
		public float time;						// 动作开始后第几秒判定 (子弹的命中忽略)
		public bool to_self;					// 只作用于施法者 (加护盾, 隐身...)
		public Collision collision = new Collision();
		public int skill_type = 1;				// 1 物理 2 元素
		public string formula;					// 伤害公式, value 为攻击力; 空则直接用攻击力; "0" 无伤害
		public int energy_regain;				// 命中后施法者回能
		public EffectBundle effect;				// 目标身上的受击特效
		public BaseShift shift;					// 目标的位移
		public List<BaseElem> elems = new List<BaseElem>();
	}

	public enum CollisionShape
	{
		Sphere = 0,		// radius
		Square = 1,		// width x length, 中心在 offset
		Circular = 2,	// start_radius..end_radius 的环
		Fan = 3,		// 环上 fan_angle 度的扇形, 朝前
	}

	// 判定范围, 相对施法者(或子弹)的位置与朝向
	public class Collision
	{
		public CollisionShape collide_shape;
		public Vector3 offset;
		public float radius;
		public float width;
		public float length;
		public float start_radius;
		public float end_radius;
		public float fan_angle;

		// point 处半径 size 的单位是否在范围内
		public bool Contains(Vector3 center, Quaternion rot, Vector3 point, float size)
		{
			// Undoes the rotation and then subtracts offset, so offset is in the shape's local
			// frame. Example: rot faces +x and point lies 2 units along +x from center with zero
			// offset; local is then (0,0,2), straight ahead.
			Vector3 local = Quaternion.Inverse(rot) * (point - center) - offset;
			// Height is dropped, so every shape is tested on the ground plane only.
			local.y = 0;
			float dis = local.magnitude;
			switch (collide_shape)
			{
				case CollisionShape.Sphere:
					// size widens each shape so a unit counts once its radius overlaps the edge;
					// with radius 2 and size 0.5, a unit 2.5 away is still inside.
					return dis <= radius + size;
				case CollisionShape.Square:
					return Mathf.Abs(local.x) <= width * 0.5f + size && Mathf.Abs(local.z) <= length * 0.5f + size;
				case CollisionShape.Fan:
					// The angle limit is half of fan_angle on each side of local forward: 90 gives
					// ±45°. A unit whose radius covers the origin (dis <= size) skips the angle
					// test and falls through to the ring test.
					if (dis > size && Vector3.Angle(Vector3.forward, local) > fan_angle * 0.5f)
					{
						return false;
					}
					return dis <= end_radius + size && dis + size >= start_radius;
				// Circular and any unlisted shape value share the ring test, with size loosening
				// both the inner and the outer bound.
				default:
					return dis <= end_radius + size && dis + size >= start_radius;
			}
		}
	}

	// 一次出招的记录: 编号 -> 技能
	public class AttackCache
	{
		public int iAttackNumber;
		public int iBaseSkillId;
		public bool hadHandleHit;
	}
}
