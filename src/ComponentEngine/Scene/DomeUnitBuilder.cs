/*
 * Creates a DomeUnitCore for a given game object and attaches its components, in two variants.
 * Players and their mirrors get a base id, a sub type and two extra components; monsters and scene
 * objects get a small type. Both variants go through NewUnit, which sets id, type, camp and
 * visibility, and then receive the same five common components.
 */
using UnityEngine;

namespace ComponentEngine
{
	// 为模型生成单位并挂上它需要的组件; 名字血条 (DrawComponent) 与出招队列由 DomeUnitCore.InitComponent 挂
	public static class DomeUnitBuilder
	{
		// 玩家 (及其镜像)
		public static DomeUnitCore BuildUnit(int real_id, int base_id, EUnitType type, short camp, GameObject go, int sub_type)
		{
			DomeUnitCore unit = NewUnit(real_id, type, camp, go);
			unit.iBaseId = base_id;
			unit.iSubType = sub_type;
			AddCommonComponents(unit);
			// Only player units get the weapon and surround-position components on top of the
			// common set.
			unit.AddComponent<MagicWeaponComponent>();
			unit.AddComponent<AroundPosComponent>();
			return unit;
		}

		// 怪物与场景物 (宝箱, 符文, 陷阱, 传送门 ...)
		public static DomeUnitCore BuildMonsterUnit(int real_id, EUnitType type, short camp, GameObject go, int small_type)
		{
			DomeUnitCore unit = NewUnit(real_id, type, camp, go);
			unit.iSmallType = small_type;
			AddCommonComponents(unit);
			return unit;
		}

		private static DomeUnitCore NewUnit(int real_id, EUnitType type, short camp, GameObject go)
		{
			DomeUnitCore unit = new DomeUnitCore(go);
			unit.iRealId = real_id;
			unit.uType = type;
			unit.bCamp = camp;
			// Every unit built here starts out visible, whatever its type.
			unit.isVisible = true;
			return unit;
		}

		private static void AddCommonComponents(DomeUnitCore unit)
		{
			unit.AddComponent<PositionComponent>();
			unit.AddComponent<CombatPartComponent>();
			unit.AddComponent<ActionComponent>();
			unit.AddComponent<StatusComponent>();
			unit.AddComponent<RoleTransparentComponent>();
		}
	}
}
