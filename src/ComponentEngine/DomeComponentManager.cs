/*
 * Holds at most one component per type for an entity and creates, activates, deactivates and finds
 * them by type. AddComponent sets the component's Entity to this manager and calls Activated
 * before storing it. RemoveComponent calls Deactivated before dropping it. CheckCommonComponent
 * mirrors a fixed set of component types into typed fields, so the read-only properties return
 * them without a dictionary lookup. GetListenComponent narrows a listener list from
 * DomeComponentMeta to this entity.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace ComponentEngine
{
public class DomeComponentManager
{
	public DomeComponentManager()
	{
	}

	private static int iNameCount = 0;
	public int iRealId = 0;
	public EUnitType uType;
	string strName;
	
	/// <summary>
	/// Keyed by exact type; AddComponent stores under typeof(T), which is the runtime type of the
	/// instance it creates with new T().
	/// </summary>
	private Dictionary<Type, DomeComponent> currComponents = new Dictionary<Type, DomeComponent>();
	
	private PositionComponent position = null;
	private CombatPartComponent combatPart = null;
	private DrawComponent draw							= null;
	private ActionComponent action						= null;
	private AIComponent ai								= null;
	private StatusComponent status 						= null;
	private RoleTransparentComponent roleTransparent	= null;
	private AttackQueueComponent attackQueue			= null;
	private AroundPosComponent aroundPos				= null;
	private MountComponent mount						= null;
	private WingComponent wing							= null;
	private PosSignComponent posSign					= null;
	private FindMonsterComponent findMonster			= null;
	private AutoReliveComponent autoRelive				= null;
	
	
	/// <summary>
	/// If a component of type T is already present, that instance is returned and no new one is
	/// created or activated.
	/// </summary>
	public T AddComponent<T>() where T : DomeComponent, new()
	{
		Type domeType = typeof(T);
		
		if (currComponents.ContainsKey(domeType))
		{
			return (T)currComponents[domeType];
		}
		
		T component    = new T();
		// Entity is assigned before Activated, so it is already set when activation runs.
		component.Entity = this;
		component.Activated();
		
		currComponents.Add(domeType, component);
		
		CheckCommonComponent(domeType, component);
		
		return component;
	}
	
	/// <summary>
	/// Matches exact types only, so a subclass of a listed type is not cached. Passing null sets
	/// the matching field to null, which RemoveComponent uses to clear the cache.
	/// </summary>
	private void CheckCommonComponent(Type type, DomeComponent component)
	{
		if (type == typeof(PositionComponent))
		{
			position = (PositionComponent)component;
		}
		else if(type == typeof(CombatPartComponent))
		{
			combatPart = (CombatPartComponent)component;
		}
		else if (type == typeof(DrawComponent))
		{
			draw = (DrawComponent)component;
		}
		else if(type == typeof(ActionComponent))
		{
			action = (ActionComponent)component;
		}
		else if (type == typeof(StatusComponent))
		{
			status = (StatusComponent)component;
		}
		else if(type == typeof(RoleTransparentComponent))
		{
			roleTransparent = (RoleTransparentComponent)component;
		}
		else if(type == typeof(AttackQueueComponent))
		{
			attackQueue = (AttackQueueComponent)component;
		}
		else if(type == typeof(AIComponent))
		{
			ai = (AIComponent)component;
		}
		else if(type == typeof(AroundPosComponent))
		{
			aroundPos = (AroundPosComponent)component;
		}
		else if(type == typeof(MountComponent))
		{
			mount = (MountComponent)component;
		}
		else if(type == typeof(WingComponent))
		{
			wing = (WingComponent)component;
		}
		else if(type == typeof(PosSignComponent))
		{
			posSign = (PosSignComponent)component;
		}
		else if(type == typeof(FindMonsterComponent))
		{
			findMonster = (FindMonsterComponent)component;
		}
		else if(type == typeof(AutoReliveComponent))
		{
			autoRelive = (AutoReliveComponent)component;
		}
	}

	/// <summary>
	/// Types that are not present are ignored. The component is deactivated, removed from the map,
	/// and then its typed field, if any, is reset to null.
	/// </summary>
	public void RemoveComponent(Type type)
	{
		if (currComponents.ContainsKey(type))
		{
			currComponents[type].Deactivated();
			currComponents.Remove(type);
			CheckCommonComponent(type, null);
		}
	}

	/// <summary>
	/// Returns null instead of throwing when no component of exactly type T exists.
	/// </summary>
	public T GetComponent<T>() where T : DomeComponent
	{
		Type domeType = typeof(T);
		
		if (currComponents.ContainsKey(domeType))
		{
			return (T)currComponents[domeType];
		}
		
		return null;
	}

	/// <summary>
	/// Returns a new list, so callers can remove components while they loop over it.
	/// </summary>
	public List<DomeComponent> GetAllComponents()
	{
		List<DomeComponent> components = new List<DomeComponent>();
		
		foreach (DomeComponent com in currComponents.Values)
		{
			components.Add(com);
		}

		return components;
	}
	
	/// <summary>
	/// With subtype 0 or below, every listener whose Entity is this manager is kept. With a
	/// positive subtype, this manager's iSubType must also equal it; for example, subtype 2 with
	/// iSubType 0 gives an empty list.
	/// </summary>
	public List<DomeComponent> GetListenComponent(Type dInterface, int subtype = 0)
	{
		List<DomeComponent> components = new List<DomeComponent>();
		
		List<DomeComponent> listenComponents = DomeComponentMeta.GetListenComponent(dInterface, subtype);

		if (subtype <= 0)
		{
			foreach (DomeComponent com in listenComponents)
			{
				if(com.Entity == this)
					components.Add(com);
			}
		}
		else
		{
			foreach (DomeComponent com in listenComponents)
			{
				if(com.Entity == this && iSubType == subtype)
					components.Add(com);
			}
		}
			
		return components;
	}

	public bool HadComponent(Type type)
	{
		return currComponents.ContainsKey(type);
	}

	/// <summary>
	/// Loops over a copy from GetAllComponents because RemoveComponent changes the dictionary, and
	/// changing a Dictionary while enumerating it throws.
	/// </summary>
	public virtual void Del()
	{
		List<DomeComponent> components = GetAllComponents();
		
		foreach (DomeComponent  com in components)
		{
			// GetType gives the same key AddComponent used, because each component was created as
			// exactly its T.
			RemoveComponent(com.GetType());
		}
	}
	
	public PositionComponent Position
	{
		get {return position;}
	}

	public CombatPartComponent CombatPart
	{
		get {return combatPart;}
	}

	public DrawComponent Draw
	{
		get {return draw;}
	}

	public ActionComponent Action
	{
		get {return action;}
	}

	public AIComponent AI
	{
		get { return ai; }
	}

	public StatusComponent Status
	{
		get { return status; }
	}

	public RoleTransparentComponent RoleTransparent
	{
		get { return roleTransparent; }
	}

	public AttackQueueComponent AttackQueue
	{
		get { return attackQueue; }
	}

	public AroundPosComponent AroundPos
	{
		get { return aroundPos; }
	}

	public MountComponent Mount
	{
		get { return mount; }
	}

	public WingComponent Wing
	{
		get { return wing; }
	}

	public AutoReliveComponent AutoRelive
	{
		get { return autoRelive; }
	}

	public PosSignComponent PosSign
	{
		get { return posSign; }
	}

	public FindMonsterComponent FindMonster
	{
		get { return findMonster; }
	}

	/// <summary>
	/// Compared with a positive subtype in GetListenComponent; it is 0 unless set.
	/// </summary>
	public int iSubType = 0;

	
	/// <summary>
	/// Lets a manager reference be tested as a bool: true when it is non-null.
	/// </summary>
	public static implicit operator bool(DomeComponentManager exists)
	{
		return (exists == null)? false: true;
	}
}
}
