/*
 * Keeps a map from integer ids to ActionComponent plus a queue of ids to drop later. Queued ids
 * are removed on each scene update, and deactivation empties the map.
 */
using System.Collections.Generic;

namespace ComponentEngine
{
	public sealed class AttackManagerComponent : DomeComponent, DomeInterface, DomeSceneUpdateEvent
	{
		public Dictionary<int, ActionComponent> attackUnits;
		public List<int> toRemoveUnits;

		public AttackManagerComponent()
		{
			attackUnits = new Dictionary<int, ActionComponent>();
			toRemoveUnits = new List<int>();

			// Registration happens in the constructor, so every instance is registered with
			// DomeComponentMeta as soon as it is created.
			DomeComponentMeta.RegistryObject(this);
		}

		/// <summary>
		/// Removes at once, unlike ids placed in toRemoveUnits, which wait for Updated.
		/// </summary>
		public void RemoveUnit(int refId)
		{
			if (attackUnits.ContainsKey(refId))
			{
				attackUnits.Remove(refId);
			}
		}

		public void AddUnit(DomeUnitCore unit, int target, Skill skill)
		{
			if (unit == null)
			{
				return;
			}
		}

		/// <summary>
		/// Dictionary.Remove ignores ids that are not present, and clearing the queue afterwards
		/// means each queued id is handled only once.
		/// </summary>
		public void Updated(DomeSceneCore scene)
		{
			foreach (int key in toRemoveUnits)
			{
				attackUnits.Remove(key);
			}

			toRemoveUnits.Clear();
		}

		public override void Deactivated()
		{
			base.Deactivated();
			attackUnits.Clear();
		}
	}
}
