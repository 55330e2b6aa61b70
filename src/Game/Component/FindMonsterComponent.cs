/*
 * Keeps a direction marker on a unit. The marker is two textured quads parented to the unit that
 * turn to point horizontally at the first entry of a sorted monster list, or at the scene's
 * nearest event position when no monsters are tracked. Activated fills the list from the monsters
 * already in the scene and builds the quads. The unit added, removed and died callbacks then keep
 * the list current. FixedUpdated aims the quads each tick and shows or hides both, the IsShow
 * setter can switch the whole marker off, and ResetPos re-places the quads for the unit's mount
 * height.
 */
using System.Collections.Generic;
using UnityEngine;
namespace ComponentEngine
{
	public sealed class FindMonsterComponent : DomeComponent, DomeInterface, DomeSceneUnitAddedEvent, DomeSceneUnitRemovedEvent, DomeSceneUnitDiedEvent, DomeSceneFixedUpdateEvent, DomeUnitAddedEvent, DomeUnitRemovedEvent, DomeUnitDiedEvent
	{
		private Texture2D bgTex;
		private Texture2D flagTex;
		/// <summary>
		/// Tracked monsters, each built with a second argument of 0. FixedUpdated sorts the list in
		/// place with Hatreder's own ordering every tick and aims at index 0.
		/// </summary>
		private List<Hatreder> hatreds;
		private DomeSceneCore scene;
		/// <summary>
		/// Index 0 holds the background quad and index 1 the arrow quad. Both are created in
		/// Activated, so every method that walks this array assumes Activated has run.
		/// </summary>
		private Transform[] planeTrans;
		private DomeUnitCore unitCore;
		private Material bg_material;
		private Material flag_material;
		private bool isShow;
		private Vector3 pos;
		private Vector3 targetPos;
		private int event_id;
		public override void Activated()
		{
			this.unitCore = (DomeUnitCore)this.Entity;
			this.bgTex = ComponentResource.LoadUI("ui_chazhaoguaiwu_ditu", string.Empty);
			this.flagTex = ComponentResource.LoadUI("ui_chazhaoguaiwu_jiantou", string.Empty);
			this.scene = DomeSceneCore.Instance;
			this.hatreds = new List<Hatreder>();
			if (this.scene != null)
			{
				Dictionary<int, DomeComponentManager>.ValueCollection allUnits = this.scene.GetAllUnits();
				if (allUnits != null && allUnits.Count > 0)
				{
					foreach (DomeComponentManager current in allUnits)
					{
						// The owner itself is skipped, and only units whose uType is EMonster are
						// added.
						if (current == this.Entity)
						{
							continue;
						}
						if (current is DomeUnitCore)
						{
							if (((DomeUnitCore)current).uType != EUnitType.EMonster)
							{
								continue;
							}
							Hatreder item = new Hatreder((DomeUnitCore)current, 0);
							this.hatreds.Add(item);
						}
					}
				}
			}
			this.planeTrans = new Transform[2];
            this.bg_material = new Material(Shader.Find("Transparent/Diffuse"));
			this.bg_material.mainTexture = this.bgTex;
			// The background quad is scaled to 0.2 on x and z, while the arrow quad keeps unit
			// scale; both sit 0.2 above the unit's origin. The mesh collider that CreatePrimitive
			// adds is destroyed so the quads take no part in physics.
			GameObject bgPlane = GameObject.CreatePrimitive(PrimitiveType.Quad);
			bgPlane.transform.localScale = new Vector3(0.2f, 1f, 0.2f);
			bgPlane.transform.parent = this.unitCore.Transform;
			bgPlane.transform.localPosition = new Vector3(0f, 0.2f, 0f);
			bgPlane.GetComponent<Renderer>().material = this.bg_material;
			Object.Destroy(bgPlane.GetComponent<MeshCollider>());
			this.planeTrans[0] = bgPlane.transform;
            this.flag_material = new Material(Shader.Find("Transparent/Diffuse"));
			this.flag_material.mainTexture = this.flagTex;
			GameObject flagPlane = GameObject.CreatePrimitive(PrimitiveType.Quad);
			flagPlane.transform.localScale = new Vector3(1f, 1f, 1f);
			flagPlane.transform.parent = this.unitCore.Transform;
			flagPlane.transform.localPosition = new Vector3(0f, 0.2f, 0f);
			flagPlane.GetComponent<Renderer>().material = this.flag_material;
			Object.Destroy(flagPlane.GetComponent<MeshCollider>());
			this.planeTrans[1] = flagPlane.transform;
			DomeComponentMeta.RegistryObject(this);
			// Only records the flag; the quads become visible once FixedUpdated finds a target.
			this.IsShow = true;
		}
		/// <summary>
		/// Releases the background texture, both materials and both quad objects, then unregisters
		/// from DomeComponentMeta.
		/// </summary>
		public override void Deactivated()
		{
			Resources.UnloadAsset(this.bgTex);
			Object.Destroy(this.bg_material);
			Object.Destroy(this.flag_material);
			for (int i = 0; i < this.planeTrans.Length; i++)
			{
				if (this.planeTrans[i] != null)
				{
					Object.Destroy(this.planeTrans[i].gameObject);
				}
			}
			DomeComponentMeta.UnRegistryObject(this);
		}
		public void ResetPos()
		{
			// Mount.Height is the mount controller's height, or 0 without a controller. When a
			// mount node exists both quads are lowered by it; for example, a height of 1.5 puts
			// them at local y -1.3 instead of 0.2.
			if (this.Entity.Mount == null || this.Entity.Mount.mount_node == null)
			{
                if (this.planeTrans[0] != null)
				{
					this.planeTrans[0].localPosition = new Vector3(0f, 0.2f, 0f);
				}
                if (this.planeTrans[1] != null)
				{
					this.planeTrans[1].transform.localPosition = new Vector3(0f, 0.2f, 0f);
				}
			}
			else
			{
                if (this.planeTrans[0] != null)
				{
					this.planeTrans[0].localPosition = new Vector3(0f, 0.2f - this.Entity.Mount.Height, 0f);
				}
                if (this.planeTrans[1] != null)
				{
					this.planeTrans[1].transform.localPosition = new Vector3(0f, 0.2f - this.Entity.Mount.Height, 0f);
				}
			}
		}
		public bool IsShow
		{
			set
			{
				this.isShow = value;
				// Setting true only stores the flag, and the next FixedUpdated decides visibility.
				if (!this.isShow)
				{
					for (int i = 0; i < this.planeTrans.Length; i++)
					{
						this.planeTrans[i].gameObject.SetActive(false);
					}
				}
			}
		}
		public void UnitRemoved(DomeUnitCore unit, DomeSceneCore unitManager)
		{
			if (unit == null)
			{
				return;
			}
			// Removes the first matching entry and stops at once, so the loop never continues over
			// a list it has just changed.
			foreach (Hatreder current in this.hatreds)
			{
				if (current.castUnit == unit)
				{
					this.hatreds.Remove(current);
					break;
				}
			}
		}
		public void UnitAdded(DomeUnitCore unit, DomeSceneCore unitManager)
		{
			if (unit.uType == EUnitType.EMonster)
			{
				// A unit already in the list is not added again, so a repeated add callback still
				// leaves one entry.
				using (List<Hatreder>.Enumerator enumerator = this.hatreds.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Hatreder current = enumerator.Current;
						if (current.castUnit == unit)
						{
							return;
						}
					}
				}
				Hatreder item = new Hatreder(unit, 0);
				this.hatreds.Add(item);
			}
		}
		public void UnitDied(DomeUnitCore unit, DomeSceneCore unitManager)
		{
			if (unit == null)
			{
				return;
			}
			foreach (Hatreder current in this.hatreds)
			{
				if (current.castUnit == unit)
				{
					this.hatreds.Remove(current);
					break;
				}
			}
		}
		public void FixedUpdated(DomeSceneCore scene)
		{
			// While hidden, the quads keep whatever active state the setter left.
			if (!this.isShow)
			{
				return;
			}
			this.pos = this.Entity.Position.CurrPosition;
			this.targetPos = this.pos;
			if (this.hatreds != null && this.hatreds.Count > 0)
			{
				// Because Sort reorders the list every tick, the monster being aimed at can change
				// whenever Hatreder's comparison result changes.
				this.hatreds.Sort();
				if (this.hatreds[0].castUnit != null)
				{
					this.targetPos = this.hatreds[0].castUnit.Position.CurrPosition;
					// A squared distance above 100 means more than 10 units away; closer targets
					// hide the arrow instead. The vertical part is zeroed so LookRotation gives a
					// pure yaw, e.g. offset (6, 3, 8), squared 109, becomes (6, 0, 8).
					if (Vector3.SqrMagnitude(this.targetPos - this.pos) > 100f)
					{
                        this.targetPos = this.targetPos - this.pos;
                        this.targetPos.y = 0f;
						for (int i = 0; i < this.planeTrans.Length; i++)
						{
							this.planeTrans[i].gameObject.SetActive(true);
                            this.planeTrans[i].rotation = Quaternion.LookRotation(this.targetPos);
						}
					}
					else
					{
						for (int j = 0; j < this.planeTrans.Length; j++)
						{
							this.planeTrans[j].gameObject.SetActive(false);
						}
					}
				}
			}
			else if (scene.GetNearestEventPos(this.pos, ref this.targetPos, ref this.event_id))
			{
                // Reached only when the list is empty. When GetNearestEventPos returns true it has
                // filled targetPos and event_id, and that position is aimed at with no distance
                // threshold.
                this.targetPos = this.targetPos - this.pos;
                this.targetPos.y = 0f;
				for (int k = 0; k < this.planeTrans.Length; k++)
				{
					this.planeTrans[k].gameObject.SetActive(true);
                    this.planeTrans[k].rotation = Quaternion.LookRotation(this.targetPos);
				}
			}
			else
			{
				// With no monster and no event, both quads are hidden.
				for (int k = 0; k < this.planeTrans.Length; k++)
				{
					this.planeTrans[k].gameObject.SetActive(false);
				}
			}
		}
	}
}
