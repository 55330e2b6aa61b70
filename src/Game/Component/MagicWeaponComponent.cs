/*
 * Floats a weapon model beside a unit under a child object named MagicWeapon. SetModel either
 * loads a new model asynchronously through LoadWeaponEvent or, for the same model, only re-applies
 * which level parts are shown; both paths use one visibility rule. Once a level is set, Updated
 * runs each frame, alternating on a timer between a Dance phase that orbits and bobs around the
 * unit and an Idle phase that holds one side. In both phases it smooths the position and spins the
 * model about its vertical axis. Deactivated removes the model and unloads its asset.
 */
using UnityEngine;
using UnityEngine.Rendering;
namespace ComponentEngine
{
	public sealed class MagicWeaponComponent : DomeComponent, DomeInterface, DomeSceneUpdateEvent
	{
		private enum Status
		{
			Idle = 1,
			Dance
		}
		/// <summary>
		/// Load callback that holds the level to display and the object the new instance is
		/// parented to.
		/// </summary>
		private class LoadWeaponEvent : AssetEngine.IAssetEvent
		{
			private short level;
			private GameObject target;
			public LoadWeaponEvent(string file_name, short level, GameObject target) : base(file_name, file_name)
			{
				this.level = level;
				this.target = target;
			}
			public override bool OnAssetLoad(AssetEngine.AssetInfo asset)
			{
				if (asset.assetObject)
				{
                    GameObject gameObject = Object.Instantiate(asset.assetObject) as GameObject;
                    Renderer[] componentsInChildren = gameObject.GetComponentsInChildren<Renderer>();
					for (int i = 0; i < componentsInChildren.Length; i++)
					{
						componentsInChildren[i].receiveShadows = false;
						componentsInChildren[i].shadowCastingMode = ShadowCastingMode.Off;
					}
					// Visibility rule: hide every direct child, show each part found by the names
					// level down to "0", then show only the highest "_" part found at or below
					// level. For level 2, parts "2", "1" and "0" show, plus "_2" if present, else
					// "_1", else "_0".
					for (int j = 0; j < gameObject.transform.childCount; j++)
					{
						gameObject.transform.GetChild(j).gameObject.SetActive(false);
					}
					for (int k = this.level; k > -1; k--)
					{
						GameObject gameObject2 = ComponentUtils.FindGameObjectInChilds(gameObject, k.ToString());
						if (gameObject2)
						{
							gameObject2.SetActive(true);
						}
					}
					for (int l = this.level; l > -1; l--)
					{
						GameObject gameObject3 = ComponentUtils.FindGameObjectInChilds(gameObject, "_" + l.ToString());
						if (gameObject3)
						{
							gameObject3.SetActive(true);
							break;
						}
					}
					// ClearCurrent and SetModel find this instance again by the model name, so
					// this name is what they match.
					gameObject.name = asset.assetName;
					gameObject.transform.parent = this.target.transform;
					gameObject.transform.localRotation = Quaternion.identity;
					gameObject.transform.localPosition = Vector3.zero;
					return true;
				}
				return false;
			}
		}
		private string current_model_file = string.Empty;
		private GameObject weapon_enity;
		/// <summary>
		/// Stays -1 until SetModel runs, and Updated does nothing while it is -1.
		/// </summary>
		private short current_level = -1;
		private float current_angle;
		/// <summary>
		/// Starts at 0, so the model does not spin until the first phase switch sets a speed.
		/// </summary>
		private float rotate_speed;
		private Vector3 velocity = Vector3.zero;
		private Vector3 current_pos = Vector3.zero;
		/// <summary>
		/// Initial Dance parameters; next_switch_time gives the first Dance 10 seconds.
		/// </summary>
		private float jump_scale = UnityEngine.Random.Range(1.8f, 2.5f);
		private float rotate_scale = UnityEngine.Random.Range(80f, 100f);
		private MagicWeaponComponent.Status current_status = MagicWeaponComponent.Status.Dance;
		private float next_switch_time = 10f;
		public override void Activated()
		{
			base.Activated();
			DomeComponentMeta.RegistryObject(this);
			// An existing MagicWeapon child is reused, so a reactivated component does not add a
			// second one.
			Transform transform = ((DomeUnitCore)this.Entity).Transform.FindChild("MagicWeapon");
			if (transform)
			{
				this.weapon_enity = transform.gameObject;
			}
			else
			{
				this.weapon_enity = new GameObject("MagicWeapon");
				this.weapon_enity.transform.parent = ((DomeUnitCore)this.Entity).Transform;
				this.weapon_enity.transform.localScale = Vector3.one;
				this.weapon_enity.transform.localRotation = Quaternion.identity;
				this.weapon_enity.transform.localPosition = Vector3.zero;
			}
			this.current_pos = this.weapon_enity.transform.position;
		}
		public override void Deactivated()
		{
			this.ClearCurrent();
			DomeComponentMeta.UnRegistryObject(this);
			base.Deactivated();
		}
		public void Updated(DomeSceneCore scene)
		{
			if (this.current_level == -1)
			{
				return;
			}
			this.next_switch_time -= Time.deltaTime;
			if (this.next_switch_time < 0f)
			{
				// Each case sets up the phase it switches to. Leaving Dance gives an Idle of 5 to
				// 10 seconds with a slow 40 to 60 degrees per second spin. Leaving Idle gives a
				// Dance of 10 to 25 seconds that spins at 300 to 350, orbits at 80 to 100 degrees
				// per second and bobs at 0.8 to 1.5 radians per second.
				switch (this.current_status)
				{
				case MagicWeaponComponent.Status.Dance:
					this.jump_scale = UnityEngine.Random.Range(1.8f, 2.5f);
					this.rotate_scale = UnityEngine.Random.Range(30f, 50f);
					this.next_switch_time = UnityEngine.Random.Range(5f, 10f);
					this.rotate_speed = UnityEngine.Random.Range(40f, 60f);
					this.current_status = MagicWeaponComponent.Status.Idle;
					break;
				case MagicWeaponComponent.Status.Idle:
					this.jump_scale = UnityEngine.Random.Range(0.8f, 1.5f);
					this.rotate_scale = UnityEngine.Random.Range(80f, 100f);
					this.next_switch_time = UnityEngine.Random.Range(10f, 25f);
					this.rotate_speed = UnityEngine.Random.Range(300f, 350f);
					this.current_status = MagicWeaponComponent.Status.Dance;
					break;
				}
			}
			Vector3 vector = Vector3.zero;
			switch (this.current_status)
			{
			case MagicWeaponComponent.Status.Dance:
                // The local anchor sits 2.5 controller radii to the side and one controller height
                // up, both scaled by the unit's x scale; radius 0.3, height 2 and scale 1 give
                // (0.75, 2, 0). It is rotated about local y by Time.time times rotate_scale for
                // the orbit, bobbed by half the controller height, then taken to world space.
                vector = new Vector3(((DomeUnitCore)this.Entity).Controller.radius * 2.5f * ((DomeUnitCore)this.Entity).Transform.localScale.x, ((DomeUnitCore)this.Entity).Controller.height * ((DomeUnitCore)this.Entity).Transform.localScale.x, 0f);
                vector = Quaternion.Euler(0f, Time.time * this.rotate_scale, 0f) * vector;
                vector.y += Mathf.Sin(Time.time * this.jump_scale) * ((DomeUnitCore)this.Entity).Controller.height * 0.5f;
                vector = ((DomeUnitCore)this.Entity).Transform.TransformPoint(vector);
                vector.y += Mathf.Sin(Time.time) * 0.1f;
                // Each axis eases toward the target with SmoothDamp over about 0.4 seconds.
                // velocity carries over between phases, so a phase switch continues from the
                // current motion.
                this.current_pos.x = Mathf.SmoothDamp(this.current_pos.x, vector.x, ref this.velocity.x, 0.4f);
                this.current_pos.y = Mathf.SmoothDamp(this.current_pos.y, vector.y, ref this.velocity.y, 0.4f);
                this.current_pos.z = Mathf.SmoothDamp(this.current_pos.z, vector.z, ref this.velocity.z, 0.4f);
				this.current_angle += Time.deltaTime * this.rotate_speed;
				break;
			case MagicWeaponComponent.Status.Idle:
                // Idle holds the same anchor without the orbit or the large bob, keeping only the
                // small world-space sway and a slower 0.5 second ease.
                vector = new Vector3(((DomeUnitCore)this.Entity).Controller.radius * 2.5f * ((DomeUnitCore)this.Entity).Transform.localScale.x, ((DomeUnitCore)this.Entity).Controller.height * ((DomeUnitCore)this.Entity).Transform.localScale.x, 0f);
                vector = ((DomeUnitCore)this.Entity).Transform.TransformPoint(vector);
                this.current_pos.x = Mathf.SmoothDamp(this.current_pos.x, vector.x, ref this.velocity.x, 0.5f);
                this.current_pos.y = Mathf.SmoothDamp(this.current_pos.y, vector.y + Mathf.Sin(Time.time) * 0.1f, ref this.velocity.y, 0.5f);
                this.current_pos.z = Mathf.SmoothDamp(this.current_pos.z, vector.z, ref this.velocity.z, 0.5f);
				this.current_angle += Time.deltaTime * this.rotate_speed;
				break;
			}
			this.weapon_enity.transform.position = this.current_pos;
			// Rotation is set absolutely from the accumulated angle, so the model's yaw does not
			// follow the unit's facing.
			this.weapon_enity.transform.rotation = Quaternion.Euler(0f, this.current_angle, 0f);
		}
		private void ClearCurrent()
		{
			if (this.current_model_file != null && this.current_model_file.Length > 0)
			{
				GameObject gameObject = ComponentUtils.FindGameObjectInChilds(this.weapon_enity, this.current_model_file);
				if (gameObject)
				{
					// Removed immediately rather than at frame end, and before its asset is
					// unloaded.
					Object.DestroyImmediate(gameObject);
				}
				ComponentUtils.UnLoadAsset(this.current_model_file, false);
			}
		}
		public void SetModel(string model, short level)
		{
			// A different model, including null or empty, clears the current one. A non-empty
			// model then starts a load from the effect directory, and the callback attaches the
			// instance.
			if (this.current_model_file != model)
			{
				this.ClearCurrent();
				if (model != null && model.Length > 0)
				{
					ComponentUtils.LoadAsset(new MagicWeaponComponent.LoadWeaponEvent(model, level, this.weapon_enity), ComponentResource.EFFECT_DIR);
				}
			}
			else
			{
				GameObject gameObject = ComponentUtils.FindGameObjectInChilds(this.weapon_enity, model);
				if (!gameObject)
				{
					// If no child with this model's name exists, the method returns without
					// recording the new level.
					return;
				}
				for (int i = 0; i < gameObject.transform.childCount; i++)
				{
					gameObject.transform.GetChild(i).gameObject.SetActive(false);
				}
				for (int j = level; j > -1; j--)
				{
					GameObject gameObject2 = ComponentUtils.FindGameObjectInChilds(gameObject, j.ToString());
					if (gameObject2)
					{
						gameObject2.SetActive(true);
					}
				}
				for (int k = level; k > -1; k--)
				{
					GameObject gameObject3 = ComponentUtils.FindGameObjectInChilds(gameObject, "_" + k.ToString());
					if (gameObject3)
					{
						gameObject3.SetActive(true);
						break;
					}
				}
			}
			this.current_model_file = model;
			this.current_level = level;
            // The weapon scales with the unit's controller radius relative to 0.3: radius 0.3
            // gives scale 1, and 0.45 gives 1.5.
            this.weapon_enity.transform.localScale = Vector3.one * (((DomeUnitCore)this.Entity).Controller.radius / 0.3f);
		}
	}
}
