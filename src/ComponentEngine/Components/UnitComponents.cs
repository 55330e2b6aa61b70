/*
 * Small per-unit components. AroundPosComponent hands each chaser its own one of eight compass
 * slots around the owner. StatusComponent keeps a normal/damaged/destroyed status and plays an
 * effect bundle on change. RoleTransparentComponent fades renderer alpha with priority levels and
 * can remove the unit once fully hidden. WingComponent shows or hides a wing model.
 * AutoReliveComponent counts down after death and revives the unit. The ones that implement
 * DomeInterface register with DomeComponentMeta when activated, so scene update and unit events
 * reach them.
 */
using UnityEngine;

namespace ComponentEngine
{
	// 围住单位的站位: 追击者各占一个方位, 不挤在一起
	public sealed class AroundPosComponent : DomeComponent
	{
		private const int SLOT_COUNT = 8;
		private DomeUnitCore[] slots = new DomeUnitCore[SLOT_COUNT];

		// chaser 的站位: 离本单位 distance, 方位尽量靠近 chaser 所在的一侧
		public Vector3 GetPos(DomeUnitCore chaser, float distance)
		{
			DomeUnitCore owner = (DomeUnitCore)Entity;
			// A chaser that already holds a slot keeps it on repeated calls.
			int index = System.Array.IndexOf(slots, chaser);
			if (index < 0)
			{
				Vector3 dir = chaser.Transform.position - owner.Transform.position;
				// Atan2(x, z) measures the angle from +z toward +x, the same convention as the
				// Euler rotation of Vector3.forward at the return, so slot 0 lies along +z.
				float angle = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
				// Each slot covers 45 degrees. Example: angle -100 gives -2.22, rounded to -2, and
				// the wrap below makes it slot 6.
				int near = Mathf.RoundToInt(angle / (360f / SLOT_COUNT));
				index = ((near % SLOT_COUNT) + SLOT_COUNT) % SLOT_COUNT;
				for (int i = 0; i < SLOT_COUNT; i++)
				{
					// Candidates are tried as near, near-1, near+1, near-2, near+2, near-3,
					// near+3, near-4, which covers all eight slots. If every slot is held, index
					// stays at the nearest slot and is shared.
					int slot = ((near + (i % 2 == 0 ? i / 2 : -(i + 1) / 2)) % SLOT_COUNT + SLOT_COUNT) % SLOT_COUNT;
					// A slot can be taken over when it is empty or its holder is dead or has no
					// AI.
					if (slots[slot] == null || slots[slot].IsDead || slots[slot].AI == null)
					{
						slots[slot] = chaser;
						index = slot;
						break;
					}
				}
			}
			return owner.Transform.position + Quaternion.Euler(0, index * 360f / SLOT_COUNT, 0) * Vector3.forward * distance;
		}

		public void Release(DomeUnitCore chaser)
		{
			int index = System.Array.IndexOf(slots, chaser);
			if (index >= 0)
			{
				slots[index] = null;
			}
		}
	}

	// 单位的状态 (帧同步的 iStatus): 0 正常, 1 受损(血量过半), 2 损毁; 受损与损毁时在身上播特效
	public sealed class StatusComponent : DomeComponent, DomeInterface, DomeSceneUpdateEvent, DomeSceneUnitDiedEvent, DomeSceneUnitReliveEvent
	{
		private short iStatus;
		private EffectBundle damageVisual;
		private EffectBundle deathVisual;

		public override void Activated()
		{
			DomeComponentMeta.RegistryObject(this);
		}

		public override void Deactivated()
		{
			DomeComponentMeta.UnRegistryObject(this);
		}

		public void SetDamageVisual(EffectBundle visual)
		{
			damageVisual = visual;
		}

		public void SetDeathVisual(EffectBundle visual)
		{
			deathVisual = visual;
		}

		public void ModifyStatus(short status)
		{
			if (status == iStatus)
			{
				return;
			}
			iStatus = status;
			DomeUnitCore unit = (DomeUnitCore)Entity;
			// Status 0 plays no effect. An unset bundle or a missing VisualManager skips playback
			// but still records the status.
			EffectBundle visual = status == 1 ? damageVisual : status == 2 ? deathVisual : null;
			if (visual != null && VisualManager.Instance != null)
			{
				VisualManager.Instance.PlayEffectBundle(unit.Transform, unit.Action ? unit.Action.Bones : null, visual, VisualType.EOther, unit.RealScale);
			}
		}

		public void Updated(DomeSceneCore scene)
		{
			CombatPartComponent part = Entity.CombatPart;
			// Only a normal unit turns damaged, once hp is above zero and at most half of max.
			// Example: max 1000, current 500: 500*2=1000 <= 1000, so it switches.
			if (iStatus == 0 && part && part.iMaxHp > 0 && part.iCurrHp * 2 <= part.iMaxHp && part.iCurrHp > 0)
			{
				ModifyStatus(1);
			}
		}

		public void UnitDied(DomeUnitCore unit, DomeSceneCore scene)
		{
			if (unit == Entity)
			{
				ModifyStatus(2);
			}
		}

		public void UnitRelive(DomeUnitCore unit, DomeSceneCore scene)
		{
			if (unit == Entity)
			{
				ModifyStatus(0);
			}
		}
	}

	// 单位的显隐: 渐变改材质的透明度, 完全隐去时关掉渲染; 可在隐去后把单位移出场景
	public sealed class RoleTransparentComponent : DomeComponent, DomeInterface, DomeSceneUpdateEvent
	{
		private const float FADE_TIME = 0.5f;

		public bool DestroyAfterHide;

		private Renderer[] renderers = new Renderer[0];
		private float fAlpha = 1f;
		private float fTarget = 1f;
		private int iLevel;			// 隐去的级别, 级别低的显现解除不了级别高的隐去

		public override void Activated()
		{
			Reset(((DomeUnitCore)Entity).Transform);
			DomeComponentMeta.RegistryObject(this);
		}

		public override void Deactivated()
		{
			DomeComponentMeta.UnRegistryObject(this);
		}

		// 换了模型(上下坐骑)后重新收集渲染器
		public void Reset(Transform root)
		{
			renderers = root.GetComponentsInChildren<Renderer>(true);
			Apply();
		}

		public void Hide(bool needFade, float value, int level)
		{
			// A hide request below the current level is ignored; an equal or higher level takes
			// over.
			if (level < iLevel)
			{
				return;
			}
			iLevel = level;
			ChangeTo(value, needFade);
		}

		public void Emerge(bool needFade, float value, int level)
		{
			if (level < iLevel)
			{
				return;
			}
			// A successful emerge drops the level back to 0, so any later hide is accepted again.
			iLevel = 0;
			ChangeTo(value, needFade);
		}

		private void ChangeTo(float value, bool needFade)
		{
			fTarget = Mathf.Clamp01(value);
			// Without fading the alpha jumps at once; with fading, Updated moves it toward the
			// target each frame.
			if (!needFade)
			{
				fAlpha = fTarget;
				Apply();
				CheckDestroy();
			}
		}

		private void Apply()
		{
			foreach (Renderer r in renderers)
			{
				if (r == null)
				{
					continue;
				}
				// Renderers are switched off entirely at zero alpha and on again at any alpha
				// above zero.
				r.enabled = fAlpha > 0f;
				foreach (Material m in r.materials)
				{
					if (m != null)
					{
						Color c = m.color;
						c.a = fAlpha;
						m.color = c;
					}
				}
			}
		}

		private void CheckDestroy()
		{
			if (fAlpha <= 0f && DestroyAfterHide)
			{
				// The flag is cleared before removal so the unit is removed only once.
				DestroyAfterHide = false;
				DomeSceneCore.Instance.RemoveUnitImmediate(Entity.iRealId);
			}
		}

		public void Updated(DomeSceneCore scene)
		{
			if (fAlpha == fTarget)
			{
				return;
			}
			// The rate is 1/FADE_TIME per second, so a full fade from 1 to 0 takes 0.5 s.
			fAlpha = Mathf.MoveTowards(fAlpha, fTarget, Time.deltaTime / FADE_TIME);
			Apply();
			CheckDestroy();
		}
	}

	// 翅膀: 身上的翅膀模型, 死亡时藏起, 复活时显示
	public sealed class WingComponent : DomeComponent
	{
		public GameObject wing_node;

		public void SetModel(GameObject model)
		{
			wing_node = model;
		}

		public void SetModelActive(bool active)
		{
			if (wing_node)
			{
				wing_node.SetActive(active);
			}
		}
	}

	// 死后倒计时, 到时自动复活
	public sealed class AutoReliveComponent : DomeComponent, DomeInterface, DomeSceneUpdateEvent
	{
		public float ReliveLeftTime;

		public override void Activated()
		{
			DomeComponentMeta.RegistryObject(this);
		}

		public override void Deactivated()
		{
			DomeComponentMeta.UnRegistryObject(this);
		}

		public void Updated(DomeSceneCore scene)
		{
			DomeUnitCore unit = (DomeUnitCore)Entity;
			// Counts down only while the unit is dead and time remains; once it reaches zero or
			// below, relive is called and later frames return early.
			if (!unit.IsDead || ReliveLeftTime <= 0f)
			{
				return;
			}
			ReliveLeftTime -= Time.deltaTime;
			if (ReliveLeftTime <= 0f)
			{
				unit.Relive();
			}
		}
	}
}
