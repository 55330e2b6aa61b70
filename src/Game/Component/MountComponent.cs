/*
 * Carries a unit on a mount model by parenting the unit's transform to the mount's "zq_pos" bone.
 * SetModel replaces any previous mount, collects the mount's Animation components and adds a
 * hidden selection halo. Deactivated detaches the unit, restores the scale saved in Activated,
 * puts it back on the terrain and destroys the mount. PlayIdle and PlayMove drive the mount's own
 * clips, and RefreshAnimation has the unit's Action replay its current move or idle after each
 * change. Height is the mount controller's height, or 0 without a controller.
 */
using System.Collections.Generic;
using UnityEngine;
namespace ComponentEngine
{
	public sealed class MountComponent : DomeComponent
	{
		public GameObject mount_node;
        private CharacterController controller;
        private string strSkinTex;
		private Vector3 gravity_volecity = Vector3.zero;
        /// <summary>
        /// The unit's scale captured in Activated. SetModel forces the unit to scale one under the
        /// bone, and Deactivated restores this value.
        /// </summary>
        private Vector3 parent_scale;
		private List<Animation> animations = new List<Animation>();
        private Transform player;
        private GameObject selectHalo;
		public override void Activated()
		{
			DomeComponentMeta.RegistryObject(this);
            this.player = ((DomeUnitCore)this.Entity).Transform;
            this.parent_scale = this.player.localScale;
		}
		public override void Deactivated()
		{
			base.Deactivated();
			if (this.mount_node)
			{
                this.player.parent = null;
                this.player.localScale = this.parent_scale;
				Vector3 currentPos = this.mount_node.transform.position;
                // The drop point is the mount's position adjusted by GetTerrainPos with the unit's
                // RealScale. Only the yaw of the unit's rotation is kept, so it stands upright.
                ComponentUtils.GetTerrainPos(ref currentPos, ((DomeUnitCore)this.Entity).RealScale);
                this.player.position = currentPos;
                this.player.localEulerAngles = new Vector3(0f, this.player.localEulerAngles.y, 0f);
				Object.DestroyImmediate(this.mount_node);
			}
            if (this.selectHalo)
            {
                Object.DestroyImmediate(this.selectHalo);
            }
            ComponentResource.FreeIcon(this.strSkinTex);
			this.RefreshAnimation();
			DomeComponentMeta.UnRegistryObject(this);
		}
		public GameObject GameObject
		{
			get
			{
				return this.mount_node;
			}
		}
		public Transform Transform
		{
			get
			{
				return this.mount_node.transform;
			}
		}
		public CharacterController Controller
		{
			get
			{
				return this.controller;
			}
		}
		public float Height
		{
			get
			{
				if (this.controller != null)
				{
					return this.controller.height;
				}
				return 0f;
			}
		}
        /// <summary>
        /// The mount controller's radius is only ever shrunk to the given value, never enlarged.
        /// </summary>
        public void SetModel(GameObject model, string skinTex, float radius)
		{
			this.controller = model.GetComponentInChildren<CharacterController>();
            if (this.controller.radius > radius)
            {
                this.controller.radius = radius;
            }
			model.transform.position = this.Entity.Position.CurrPosition;
            model.transform.eulerAngles = ((DomeUnitCore)this.Entity).Transform.eulerAngles;
			GameObject gameObject = ComponentUtils.GetBodyBone(model, "zq_pos");
            // Without the bone the method stops here. By then the controller radius and model
            // transform have already been changed, and the previous mount stays in place.
            if (gameObject == null)
            {
                return;
            }
			this.animations.Clear();
            Transform transform = ((DomeUnitCore)this.Entity).Transform;
			// The unit is unparented before the old mount is destroyed, since destroying the mount
			// would also destroy its children, the unit included.
			if (this.mount_node)
			{
                transform.parent = null;
                ComponentResource.FreeIcon(this.strSkinTex);
				Object.DestroyImmediate(this.mount_node);
			}
            this.strSkinTex = skinTex;
			if (model)
			{
				Animation[] componentsInChildren = model.GetComponentsInChildren<Animation>();
				if (componentsInChildren != null && componentsInChildren.Length > 0)
				{
					this.animations.AddRange(componentsInChildren);
				}
			}
            this.mount_node = model;
            // The halo is a child of the mount at its origin, 2.5 times its prefab scale, and
            // stays hidden until SetSelected(true).
            this.selectHalo = (Object.Instantiate(ComponentResource.GetPrefab("SelectHalo")) as GameObject);
            if (this.selectHalo != null)
            {
                this.selectHalo.transform.parent = this.mount_node.transform;
                this.selectHalo.transform.localPosition = new Vector3(0f, 0f, 0f);
                this.selectHalo.transform.localScale *= 2.5f;
                this.selectHalo.SetActive(false);
            }
            // Local position, rotation and scale are reset so the unit sits exactly on the bone.
            transform.parent = gameObject.transform;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
			this.RefreshAnimation();
		}
        public void SetSelected(bool select)
        {
            if (this.selectHalo != null)
            {
                this.selectHalo.SetActive(select);
            }
        }
		private void RefreshAnimation()
		{
			if ((DomeComponent)this.Entity.Action && this.Entity.Action.current_animation != null)
			{
				// Current animations whose names contain paobu, cbpb, zqpb or zqxz are reissued as
				// a move, and those with daiji, cbdj or zqzddj as idle, so the unit's action is
				// replayed after the mount changes.
				if (this.Entity.Action.current_animation.Contains("paobu") || this.Entity.Action.current_animation.Contains("cbpb") || this.Entity.Action.current_animation.Contains("zqpb") || this.Entity.Action.current_animation.Contains("zqxz"))
				{
					this.Entity.Action.PlayMove(0, -1f, false, 1f, true);
				}
				else if (this.Entity.Action.current_animation.Contains("daiji") || this.Entity.Action.current_animation.Contains("cbdj") || this.Entity.Action.current_animation.Contains("zqzddj"))
				{
					this.Entity.Action.PlayIdle(false, 1f);
				}
			}
		}
		public void PlayIdle()
		{
			if (this.mount_node && this.animations.Count > 0)
			{
				for (int i = 0; i < this.animations.Count; i++)
				{
					// Each Animation component plays its first state whose name contains daiji,
					// looped; components without such a state keep their current clip.
					foreach (AnimationState animationState in this.animations[i])
					{
						if (animationState.name.Contains("daiji"))
						{
							animationState.wrapMode = WrapMode.Loop;
							this.animations[i].Play(animationState.name);
							break;
						}
					}
				}
			}
		}
		public void PlayMove(float scale = 1f)
		{
			if (this.mount_node && this.animations.Count > 0)
			{
				for (int i = 0; i < this.animations.Count; i++)
				{
					foreach (AnimationState animationState in this.animations[i])
					{
						if (animationState.name.Contains("paobu"))
						{
							// Speed is the inverse of scale: scale 2 plays the run at half speed,
							// and 0.5 at double.
							animationState.speed = 1f / scale;
							animationState.wrapMode = WrapMode.Loop;
							this.animations[i].Play(animationState.name);
							break;
						}
					}
				}
			}
		}
	}
}
