/*
 * Small data types for attribute bonuses and hatred ranking, plus DisChecker. DisChecker is a
 * MonoBehaviour that, each frame, compares every scene unit's horizontal distance to its own
 * position plus an offset. It fires its callback only when a unit crosses the radius. Units that
 * drop out of the scene's list are forgotten without a leave callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ComponentEngine
{
	// 属性加成: bType '+' 加值, '*' 千分比
	public class Bonus
	{
		public int iRefid;
		public EnumAttrType attrName;
		public int iValue;
		public char bType;
	}

	// 可加成属性的取值范围与其基础属性
	public class BonusConf
	{
		public int iMinValue;
		public int iMaxValue;
		public EnumAttrType baseAttr;

		public BonusConf(int min_value, int max_value, EnumAttrType base_attr)
		{
			iMinValue = min_value;
			iMaxValue = max_value;
			baseAttr = base_attr;
		}
	}

	// 仇恨: 排序后仇恨最高的在前
	public class Hatreder : IComparable<Hatreder>
	{
		public DomeUnitCore castUnit;
		public int iHatred;

		public Hatreder(DomeUnitCore unit, int hatred)
		{
			castUnit = unit;
			iHatred = hatred;
		}

		public int CompareTo(Hatreder other)
		{
			// The comparison is reversed so sorting is descending: hatred 9 sorts before hatred 5.
			return other.iHatred.CompareTo(iHatred);
		}
	}

	// 单位进出检测范围时的回调
	public delegate void DomeChangeEvent(bool enter, DomeUnitCore unit, int event_id);

	// 距离检测器: 挂在跟随观察者的物体上, 每帧比较场景中单位的水平距离, 进出半径时回调
	public class DisChecker : MonoBehaviour
	{
		private ECheckerModel model;
		private float fRadius;
		private Vector3 offset;
		private DomeChangeEvent onChange;
		private int iEventId;
		private HashSet<DomeUnitCore> inside = new HashSet<DomeUnitCore>();
		private List<DomeUnitCore> gone = new List<DomeUnitCore>();

		public void Init(ECheckerModel model, float radius, Vector3 offset, DomeChangeEvent on_change, int event_id)
		{
			this.model = model;
			this.offset = offset;
			onChange = on_change;
			iEventId = event_id;
			SetTriggerRadius(radius);
		}

		public void SetTriggerRadius(float radius)
		{
			fRadius = radius;
		}

		void Update()
		{
			DomeSceneCore scene = DomeSceneCore.Instance;
			// Nothing happens until Init has set a callback, and nothing happens for any model
			// other than EAll.
			if (scene == null || onChange == null || model != ECheckerModel.EAll)
			{
				return;
			}
			Vector3 center = transform.position + offset;
			List<DomeUnitCore> units = scene.GetAllUnitsList();
			foreach (DomeUnitCore unit in units)
			{
				// Units without a game object are skipped and keep whatever in or out state they
				// had.
				if (unit.BaseGameObject == null)
				{
					continue;
				}
				Vector3 diff = unit.BaseGameObject.transform.position - center;
				// Height is ignored, and squared lengths avoid a square root. With radius 3, a
				// horizontal offset of (2, 2) counts as inside because 8 <= 9.
				diff.y = 0;
				bool now_in = diff.sqrMagnitude <= fRadius * fRadius;
				// The callback fires only on transitions, not on every frame a unit stays in or
				// stays out.
				if (now_in != inside.Contains(unit))
				{
					if (now_in)
					{
						inside.Add(unit);
					}
					else
					{
						inside.Remove(unit);
					}
					onChange(now_in, unit, iEventId);
				}
			}
			// 已离开场景的单位不再记录
			gone.Clear();
			foreach (DomeUnitCore unit in inside)
			{
				if (!units.Contains(unit))
				{
					gone.Add(unit);
				}
			}
			foreach (DomeUnitCore unit in gone)
			{
				inside.Remove(unit);
			}
		}
	}
}

// 编辑器中显示的名称与排序
[AttributeUsage(AttributeTargets.Class)]
public class NameAttribute : Attribute
{
	public string strName;
	public int iOrder;

	public NameAttribute(string name, int order)
	{
		strName = name;
		iOrder = order;
	}
}
