/*
 * Draws, in OnGUI, a rotated sign texture at the unit's projected screen position, plus an
 * optional drop texture above it. Updated computes the rectangles and angle each frame. Init
 * supplies the textures and can come before or after Activated, since both recompute isEnable.
 * Setting IsDeath stops both drawings.
 */
using UnityEngine;
namespace ComponentEngine
{
	public sealed class PosSignComponent : DomeComponent, DomeInterface, DomeSceneUpdateEvent, DomeSceneRenderUIEvent
	{
		private Texture2D signTex;
		private Rect rect;
		private Vector2 pivot;
		private float angle;
		private float fControllerHeight;
		private Transform trans;
		private bool isEnable;
		private bool isDrawPosSian;
		private bool isDeath;
		private Texture2D dropTex;
		private Rect dropRect;
		public override void Activated()
		{
			DomeUnitCore domeUnitCore = (DomeUnitCore)this.Entity;
			if (domeUnitCore != null)
			{
				this.trans = domeUnitCore.Transform;
				if (domeUnitCore.Controller != null)
				{
					this.fControllerHeight = domeUnitCore.Controller.height * 0.5f;
				}
			}
			// The sign rect is 63 by 60 pixels scaled by imageScaleX; GetWorldToScreenPoint later
			// fills in its position.
			this.rect = new Rect(0f, 0f, 63f * ComponentUtils.imageScaleX, 60f * ComponentUtils.imageScaleX);
			this.angle = 0f;
			DomeComponentMeta.RegistryObject(this);
			this.isEnable = (this.trans != null && this.signTex != null);
		}
		public void Init(Texture2D sign_tex, Texture2D drop_tex)
		{
			this.signTex = sign_tex;
			this.dropTex = drop_tex;
			this.isEnable = (this.trans != null && this.signTex != null);
		}
		public override void Deactivated()
		{
			DomeComponentMeta.UnRegistryObject(this);
		}
		public bool IsDeath
		{
			set
			{
				this.isDeath = value;
			}
		}
		public void Updated(DomeSceneCore scene)
		{
			this.isDrawPosSian = false;
			if (!this.isDeath && this.isEnable)
			{
				if (ComponentUtils.GetWorldToScreenPoint(this.trans.position + Vector3.up * this.fControllerHeight, ref this.rect))
				{
					this.isDrawPosSian = true;
					// Angle from screen right to the vector from screen centre to the rect corner,
					// with y flipped to point up. Vector2.Angle only gives 0 to 180, so positions
					// above the centre use 360 minus it; a rect at the top centre gives 90, then
					// 270.
					this.angle = Vector2.Angle(Vector2.right, new Vector2(this.rect.x - (float)Screen.width * 0.5f, (float)Screen.height * 0.5f - this.rect.y));
					if (this.rect.y < (float)Screen.height * 0.5f)
					{
						this.angle = 360f - this.angle;
					}
					this.pivot.x = this.rect.x + this.rect.width * 0.5f;
					this.pivot.y = this.rect.y + this.rect.height * 0.5f;
				}
				this.dropRect = ComponentUtils.GetRect(42f, 42f, Camera.main, this.trans.position + Vector3.up * this.fControllerHeight);
				// Shifted up by half its height so the drop texture sits above the projected
				// point.
				this.dropRect.y -= this.dropRect.height * 0.5f;
			}
		}
		public void OnGUI(DomeSceneCore scene)
		{
			if (this.isDrawPosSian)
			{
				// The GUI matrix is saved and restored so that only the sign is rotated, around
				// the rect centre.
				Matrix4x4 matrix = GUI.matrix;
				GUIUtility.RotateAroundPivot(this.angle, this.pivot);
				GUI.DrawTexture(this.rect, this.signTex);
				GUI.matrix = matrix;
			}
			if (!this.isDeath && this.dropTex != null)
			{
				GUI.DrawTexture(this.dropRect, this.dropTex);
			}
		}
	}
}
