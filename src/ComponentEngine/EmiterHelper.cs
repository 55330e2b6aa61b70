/*
 * Holds the runtime state of one emitter: the emitter and bullet definitions, the owning unit and
 * action helper, and counters, angles and timing for emission. The constructor takes its layer
 * from the owner's base GameObject, or Unity's "Default" layer when the owner or that object is
 * null. BulletHelper copies iLayer from here.
 */
using UnityEngine;

namespace ComponentEngine
{
	public class EmiterHelper
	{
		public float born_time = 0.0f;
		public Vector3 init_base_pos = Vector3.zero;
		public Quaternion init_base_rot = Quaternion.identity;
		public Vector3 next_offset = Vector3.zero;

		//static object
		public Emiter emiter;
		public Bullet bullet;
		public ActionHelper action_helper;

		//helper
		public DomeUnitCore master;
		public int leave_bullet_count = 0;
		public float last_emit_time = 0.0f;
		public Transform base_node = null;
		public float next_angle = 0.0f;
		public Transform target = null;
		public Vector3 target_pos;
		public int emit_count = 0;
		public int iLayer;

		public EmiterHelper(Emiter emiter, DomeUnitCore master, Bullet bullet, ActionHelper action_helper)
		{
			this.emiter = emiter;
			this.bullet = bullet;

			//helper
			this.master = master;
			this.action_helper = action_helper;

			if (master != null && master.BaseGameObject != null)
			{
				iLayer = master.BaseGameObject.layer;
			}
			else
			{
				iLayer = LayerMask.NameToLayer("Default");
			}
		}
	}
}
