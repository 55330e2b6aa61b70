/*
 * Holds runtime state for one bullet instance: its definitions, owner, target, spawn transform,
 * flight curve, timing and a per-unit collision record. The constructor takes the owner, emitter
 * and layer from the EmiterHelper that spawned the bullet.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ComponentEngine
{
	public class BulletHelper
	{
		//static object
		public Emiter emiter;
		public Bullet bullet;
		public DomeUnitCore master;
		public EmiterHelper emiter_helper;
		public Transform base_node;
		public Transform target;
		public Vector3 target_pos;
		
		//helper
		public int index = -1;
		public GameObject entity = null;
		public Vector3 born_pos;
		public Quaternion born_rot;
		public Vector3 init_base_pos = Vector3.zero;
		public Quaternion init_base_rot = Quaternion.identity;
		public Vector3 pos_on_actor = Vector3.zero;
		public Quaternion rot_on_actor = Quaternion.identity;
		public float born_time = 0.0f;
		public QuadBez move_curve = null;
		public float fly_time = 0.0f;
		
		/// <summary>
		/// One entry per unit this bullet has touched, keyed by the unit; each CollisionStatus
		/// holds an is_in flag and a count.
		/// </summary>
		public Dictionary<DomeUnitCore, CollisionStatus> collided_units = 
								new Dictionary<DomeUnitCore, CollisionStatus>();
		public float last_collide_time = 0.0f;

		public int leave_count = 0;
		public int iLayer = 1;

		/// <summary>
		/// index is stored as given; when emiter_helper is null, emiter_helper, master and emiter
		/// stay null and iLayer keeps its default of 1.
		/// </summary>
		public BulletHelper(Bullet bullet, int index, EmiterHelper emiter_helper)
		{
			this.bullet = bullet;
			this.index = index;
			if (emiter_helper != null)
			{
				this.emiter_helper = emiter_helper;
				this.master = emiter_helper.master;
				this.emiter = emiter_helper.emiter;
				this.iLayer = emiter_helper.iLayer;
			}
		}
	}

	public class CollisionStatus
	{
		public bool is_in = false;
		public int count = 0;
	}
}
