/*
 * Drives skill projectiles. Bullet and Emiter are data rows with copy constructors. An
 * EmiterHelper queued through AddEmiter records the caster's pose and target; the singleton
 * BulletManager, updated once per scene frame, then fires that emitter's bullets on schedule. Each
 * fired bullet becomes a BulletHelper with its own game object. UpdateBullet moves it in one of
 * three motion modes, tests it against enemy units and ends it on hit count or lifetime.
 * EmitBullet replays a single bullet from a sync message without using the emitter schedule.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ComponentEngine
{
	// 子弹
	public class Bullet
	{
		public EffectBundle effect;				// 子弹的模型特效
		public float speed = 10f;				// 直线飞行速度
		public float fly_time = 1f;				// 存活时间
		public float height;					// >0 时沿抛物线在 fly_time 内飞到目标点
		public bool bind_actor;					// 跟随施法者 (环绕, 光环)
		public int collide_count = 1;			// 可命中几次, -1 不限
		public float collide_interval;			// 停在范围内的单位每隔多久再命中, 0 只命中一次
		public Hit hit = new Hit();

		public Bullet()
		{
		}

		public Bullet(Bullet source)
		{
			effect = source.effect;
			speed = source.speed;
			fly_time = source.fly_time;
			height = source.height;
			bind_actor = source.bind_actor;
			collide_count = source.collide_count;
			collide_interval = source.collide_interval;
			hit = source.hit;
		}
	}

	// 发射器: 动作开始 start_time 秒后, 每隔 interval 发射一颗, 共 count 颗
	public class Emiter
	{
		public int baseid;
		public float start_time;
		public int count = 1;
		public float interval;
		public string binding;					// 发射骨骼, 空为施法者脚下
		public Vector3 offset;					// 发射点偏移 (施法者朝向下)
		public Vector3 offset_step;				// 每颗偏移的增量
		public float angle;						// 水平偏转角度
		public float angle_step;				// 每颗角度的增量
		public bool to_target;					// 朝目标发射

		public Emiter()
		{
		}

		public Emiter(Emiter source)
		{
			baseid = source.baseid;
			start_time = source.start_time;
			count = source.count;
			interval = source.interval;
			binding = source.binding;
			offset = source.offset;
			offset_step = source.offset_step;
			angle = source.angle;
			angle_step = source.angle_step;
			to_target = source.to_target;
		}
	}

	// 所有发射器与飞行中的子弹, 随场景每帧更新
	public sealed class BulletManager : DomeComponent, DomeInterface, DomeSceneUpdateEvent
	{
		private static BulletManager instance;
		private List<EmiterHelper> emiters = new List<EmiterHelper>();
		private List<BulletHelper> bullets = new List<BulletHelper>();

		public static BulletManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new BulletManager();
					// Registration happens once, on first access, and hooks the manager into the
					// per-frame scene updates.
					DomeComponentMeta.RegistryObject(instance);
				}
				return instance;
			}
		}

		public void AddEmiter(EmiterHelper helper)
		{
			DomeUnitCore master = helper.master;
			SkillHelper skill_helper = helper.action_helper.skill_helper;
			// Later shot times are measured from this moment. The target is kept as a Transform,
			// so to_target shots follow it as it moves; target_pos is the fallback when there is
			// none.
			helper.born_time = Time.time;
			helper.init_base_pos = master.Transform.position;
			helper.init_base_rot = master.Transform.rotation;
			helper.base_node = SkillHelper.GetBone(master, helper.emiter.binding);
			helper.leave_bullet_count = helper.emiter.count;
			helper.next_offset = helper.emiter.offset;
			helper.next_angle = helper.emiter.angle;
			helper.target = skill_helper.target ? skill_helper.target.Transform : null;
			helper.target_pos = skill_helper.target_pos;
			emiters.Add(helper);
		}

		public void StopEmiter(SkillHelper skill_helper)
		{
			emiters.RemoveAll(e => e.action_helper.skill_helper == skill_helper);
		}

		// 按同步消息重放第 bullet_index 颗子弹
		public void EmitBullet(DomeUnitCore master, Skill skill, short emiter_id, short bullet_index, Vector3 pos, Vector3 dir)
		{
			Bullet bullet;
			int action_index;
			Emiter emiter = skill.FindEmiter(emiter_id, out bullet, out action_index);
			if (emiter == null || bullet == null || !master)
			{
				return;
			}
			SkillHelper skill_helper = new SkillHelper(master, skill, 0);
			EmiterHelper helper = new EmiterHelper(emiter, master, bullet, new ActionHelper(skill_helper, action_index));
			helper.base_node = master.Transform;
			// The replayed target point is where a straight shot would be after its full lifetime:
			// speed 10 and fly_time 1 put it 10 units along dir from pos.
			helper.target_pos = pos + dir * bullet.speed * bullet.fly_time;
			// Facing uses the flattened direction; a vertical or zero dir falls back to the
			// caster's rotation.
			dir.y = 0;
			Fire(helper, bullet_index, pos, dir.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(dir) : master.Transform.rotation);
		}

		public void Updated(DomeSceneCore scene)
		{
			for (int i = emiters.Count - 1; i >= 0; i--)
			{
				EmiterHelper e = emiters[i];
				// An emitter is dropped as soon as its caster is gone, dead or has no transform.
				if (!e.master || e.master.IsDead || e.master.Transform == null)
				{
					emiters.RemoveAt(i);
					continue;
				}
				// Shot k is due start_time + k * interval after AddEmiter, and the loop fires
				// every shot already due. With start 0.2, interval 0.1 and count 3, shots are due
				// at 0.2, 0.3 and 0.4, so a frame at 0.35 fires the first two together.
				while (e.leave_bullet_count > 0 && Time.time - e.born_time >= e.emiter.start_time + e.emit_count * e.emiter.interval)
				{
					Transform node = e.base_node != null ? e.base_node : e.master.Transform;
					Quaternion face = e.master.Transform.rotation;
					if (e.emiter.to_target)
					{
						Vector3 d = (e.target != null ? e.target.position : e.target_pos) - node.position;
						d.y = 0;
						if (d.sqrMagnitude > 0.0001f)
						{
							face = Quaternion.LookRotation(d);
						}
					}
					// The offset is turned by the facing, and the accumulated angle is added as a
					// yaw on top. Successive shots therefore fan out by angle_step degrees and
					// shift by offset_step.
					Fire(e, e.emit_count, node.position + face * e.next_offset, face * Quaternion.Euler(0, e.next_angle, 0));
					e.emit_count++;
					e.leave_bullet_count--;
					e.last_emit_time = Time.time;
					e.next_offset += e.emiter.offset_step;
					e.next_angle += e.emiter.angle_step;
				}
				if (e.leave_bullet_count <= 0)
				{
					emiters.RemoveAt(i);
				}
			}

			for (int i = bullets.Count - 1; i >= 0; i--)
			{
				if (UpdateBullet(bullets[i]))
				{
					if (bullets[i].entity)
					{
						Object.Destroy(bullets[i].entity);
					}
					bullets.RemoveAt(i);
				}
			}
		}

		private void Fire(EmiterHelper e, int index, Vector3 pos, Quaternion rot)
		{
			BulletHelper b = new BulletHelper(e.bullet, index, e);
			Transform actor = e.master.Transform;
			b.base_node = e.base_node;
			b.target = e.target;
			b.target_pos = e.target_pos;
			b.born_pos = pos;
			b.born_rot = rot;
			b.born_time = Time.time;
			b.fly_time = b.bullet.fly_time;
			b.leave_count = b.bullet.collide_count;
			b.init_base_pos = actor.position;
			b.init_base_rot = actor.rotation;
			// Position and rotation are also stored relative to the caster, so a bind_actor bullet
			// keeps the same local placement as the caster moves and turns.
			b.pos_on_actor = Quaternion.Inverse(actor.rotation) * (pos - actor.position);
			b.rot_on_actor = Quaternion.Inverse(actor.rotation) * rot;
			if (b.bullet.height > 0)
			{
				// The control point is the midpoint raised by height, so the curve peaks at half
				// of that: height 4 gives a top 2 units above the midpoint.
				Vector3 end = b.target != null ? b.target.position : b.target_pos;
				b.move_curve = new QuadBez(pos, end, (pos + end) * 0.5f + Vector3.up * b.bullet.height);
			}
			b.entity = new GameObject("bullet");
			b.entity.layer = b.iLayer;
			b.entity.transform.position = pos;
			b.entity.transform.rotation = rot;
			EffectBundle eb = b.bullet.effect;
			if (eb != null)
			{
				if (eb.visual != null)
				{
					VisualEffect visual = new VisualEffect(eb.visual);
					visual.binding = b.entity.name;	// 挂在子弹上随之移动
					VisualManager.Instance.PlayVisualEffect(e.action_helper.skill_helper, b.entity.transform, visual, VisualType.EAction, e.master.RealScale);
				}
				VisualManager.Instance.PlaySoundEffect(b.entity, eb.sound);
			}
			bullets.Add(b);
		}

		// 返回 true 表示子弹结束
		private bool UpdateBullet(BulletHelper b)
		{
			// A vanished caster or a destroyed bullet object ends the bullet at once.
			if (!b.master || b.master.Transform == null || !b.entity)
			{
				return true;
			}
			float t = Time.time - b.born_time;
			Transform tr = b.entity.transform;
			// Motion priority is: bound to the caster first, then the arc, otherwise a straight
			// line at speed along the birth rotation.
			if (b.bullet.bind_actor)
			{
				tr.position = b.master.Transform.TransformPoint(b.pos_on_actor);
				tr.rotation = b.master.Transform.rotation * b.rot_on_actor;
			}
			else if (b.move_curve != null)
			{
				// The arc is paced by lifetime, not by speed: when t reaches fly_time the bullet
				// sits on the end point.
				Vector3 pos = b.move_curve.Interp(Mathf.Clamp01(t / b.fly_time));
				if ((pos - tr.position).sqrMagnitude > 0.000001f)
				{
					tr.rotation = Quaternion.LookRotation(pos - tr.position);
				}
				tr.position = pos;
			}
			else
			{
				tr.position = b.born_pos + b.born_rot * Vector3.forward * (b.bullet.speed * t);
			}

			SkillHelper skill_helper = b.emiter_helper.action_helper.skill_helper;
			Hit hit = b.bullet.hit;
			// again is decided once per frame from the last time anything was hit. A unit that
			// stays inside is hit again only after collide_interval has passed; with 0 it is hit
			// only on entry.
			bool again = b.bullet.collide_interval > 0 && Time.time - b.last_collide_time >= b.bullet.collide_interval;
			bool hitted = false;
			foreach (DomeUnitCore unit in DomeSceneCore.Instance.GetAllUnitsList())
			{
				if (!skill_helper.IsEnemy(unit))
				{
					continue;
				}
				bool inside = hit.collision.Contains(tr.position, tr.rotation, unit.Transform.position, unit.Controller.radius);
				CollisionStatus status;
				// A unit is tracked only after it has first been inside. Its is_in flag makes a
				// later re-entry count as a new hit.
				if (!b.collided_units.TryGetValue(unit, out status))
				{
					if (!inside)
					{
						continue;
					}
					status = new CollisionStatus();
					b.collided_units.Add(unit, status);
				}
				if (inside && (!status.is_in || again))
				{
					status.count++;
					hitted = true;
					skill_helper.DoHit(hit, unit, b.bullet, tr.position);
					// Only a positive count is spent, so collide_count -1 never ends the bullet by
					// hits, while 1 ends it on the first hit.
					if (b.leave_count > 0 && --b.leave_count == 0)
					{
						return true;
					}
				}
				status.is_in = inside;
			}
			if (hitted)
			{
				b.last_collide_time = Time.time;
			}
			// Otherwise the bullet ends when its lifetime runs out.
			return t >= b.fly_time;
		}
	}
}
