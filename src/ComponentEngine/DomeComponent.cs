/*
 * Defines the base component, the event interfaces, and DomeComponentMeta, a static registry
 * mapping each interface type a component implements to the registered components. Components add
 * themselves in Activated and remove themselves in Deactivated. The scene asks GetListenComponent
 * for the listeners of an interface and calls them through that interface.
 */
using System;
using System.Collections.Generic;

namespace ComponentEngine
{
	/// <summary>
	/// 单位组件基类: Entity 为所属单位, 添加时 Activated, 移除时 Deactivated
	/// </summary>
	public class DomeComponent
	{
		public DomeComponentManager Entity;

		public virtual void Activated()
		{
		}

		public virtual void Deactivated()
		{
		}

		/// <summary>
		/// Lets code write if (component) as a null test, which the other components use
		/// throughout.
		/// </summary>
		public static implicit operator bool(DomeComponent exists)
		{
			return exists != null;
		}
	}

	/// <summary>
	/// 可向 DomeComponentMeta 注册, 监听场景事件的组件
	/// </summary>
	public interface DomeInterface
	{
	}

	public interface DomeSceneUpdateEvent
	{
		void Updated(DomeSceneCore scene);
	}

	public interface DomeSceneFixedUpdateEvent
	{
		void FixedUpdated(DomeSceneCore scene);
	}

	public interface DomeSceneRenderUIEvent
	{
		void OnGUI(DomeSceneCore scene);
	}

	public interface DomeSceneUnitAddedEvent
	{
		void UnitAdded(DomeUnitCore unit, DomeSceneCore scene);
	}

	public interface DomeSceneUnitRemovedEvent
	{
		void UnitRemoved(DomeUnitCore unit, DomeSceneCore scene);
	}

	public interface DomeSceneUnitDiedEvent
	{
		void UnitDied(DomeUnitCore unit, DomeSceneCore scene);
	}

	public interface DomeSceneUnitReliveEvent
	{
		void UnitRelive(DomeUnitCore unit, DomeSceneCore scene);
	}

	public interface DomeUnitAddedEvent
	{
		void UnitAdded(DomeUnitCore unit, DomeSceneCore scene);
	}

	public interface DomeUnitRemovedEvent
	{
		void UnitRemoved(DomeUnitCore unit, DomeSceneCore scene);
	}

	public interface DomeUnitDiedEvent
	{
		void UnitDied(DomeUnitCore unit, DomeSceneCore scene);
	}

	/// <summary>
	/// 组件事件注册表: 组件按其实现的事件接口登记, 场景按接口取出监听者
	/// </summary>
	public static class DomeComponentMeta
	{
		private static Dictionary<Type, List<DomeComponent>> listeners = new Dictionary<Type, List<DomeComponent>>();

		public static void RegistryObject(DomeComponent component)
		{
			// Registers under every interface the runtime type implements, DomeInterface included.
			// The Contains check keeps repeated registration from adding duplicates.
			foreach (Type type in component.GetType().GetInterfaces())
			{
				List<DomeComponent> list;
				if (!listeners.TryGetValue(type, out list))
				{
					list = new List<DomeComponent>();
					listeners.Add(type, list);
				}
				if (!list.Contains(component))
				{
					list.Add(component);
				}
			}
		}

		public static void UnRegistryObject(DomeComponent component)
		{
			// Removes from every list, whatever interfaces the component has.
			foreach (List<DomeComponent> list in listeners.Values)
			{
				list.Remove(component);
			}
		}

		/// <summary>
		/// Each call returns a new list, so callers may iterate it while listeners register or
		/// unregister. A positive subtype keeps only components whose Entity has that iSubType,
		/// which drops components without an Entity.
		/// </summary>
		public static List<DomeComponent> GetListenComponent(Type dInterface, int subtype = 0)
		{
			List<DomeComponent> list;
			if (!listeners.TryGetValue(dInterface, out list))
			{
				return new List<DomeComponent>();
			}
			List<DomeComponent> components = new List<DomeComponent>();
			foreach (DomeComponent com in list)
			{
				if (subtype <= 0 || (com.Entity != null && com.Entity.iSubType == subtype))
				{
					components.Add(com);
				}
			}
			return components;
		}
	}
}
