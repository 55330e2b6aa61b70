/*
 * Picks animation clip names, held as string constants, from a unit's mount, wing, scene and role
 * flags. It also resolves a mount attack clip from the end of its name.
 */
using System.Collections.Generic;
namespace ComponentEngine
{
	public static class AnimationName
	{
		public const string ANIMATION_WALK = "xingzou";
		public const string ANIMATION_SCENE_RUN = "paobu1";
		public const string ANIMATION_FUBEN_RUN = "paobu2";
		public const string ANIMATION_IDLE = "daiji1";
		public const string ANIMATION_FIGHT_IDLE = "zhandoudaiji";
		public const string ANIMATION_FLY_IDLE = "cbdj";
		public const string ANIMATION_MOUNT_IDLE = "zqzddj1";
		public const string ANIMATION_FLY_RUN = "cbpb";
		public const string ANIMATION_MOUNT_RUN = "zqpb";
		public const string ANIMATION_MOUNT_WALK = "zqxz";

		public const string ANIMATION_BORN = "chusheng";

		public static List<string> ANIMATION_MOUNT_ATTACKS = new List<string>
		{
			"zqdaji1",
			"zqdaji1_hui",
			"zqdaji2",
			"zqdaji2_hui",
			"zqdaji3",
			"zqdaji4",
			"zqshifa"
		};
		
		/// <summary>
		/// A mount outranks wings, and wings outrank the ground cases. On the ground the fight idle
		/// is used outside the scene and for monsters inside it. For example, inscene=true and
		/// monster=false with no mount or wings gives ANIMATION_IDLE.
		/// </summary>
		public static string IDLE(bool inscene, bool hadMount, bool hadwing,bool monster)
		{
			if(hadMount)
			{
				return ANIMATION_MOUNT_IDLE;
			}
			else if (hadwing)
			{
				return ANIMATION_FLY_IDLE;
			}
			else
			{
				if(inscene)
				{
					if(monster)
					{
						return ANIMATION_FIGHT_IDLE;
					}
					else
					{
						return ANIMATION_IDLE;
					}
				}
				else
				{
					return ANIMATION_FIGHT_IDLE;
				}
			}
		}

		/// <summary>
		/// Uses the same precedence as IDLE. Only a grounded player in the scene gets
		/// ANIMATION_SCENE_RUN; every other grounded case gets ANIMATION_FUBEN_RUN.
		/// </summary>
		public static string MOVE(bool inscene, bool hadMount, bool hadwing, bool player)
		{
			if(hadMount)
			{
				return ANIMATION_MOUNT_RUN;
			}
			else if (hadwing)
			{
				return ANIMATION_FLY_RUN;
			}
			else
			{
				if(inscene && player)
				{
					return ANIMATION_SCENE_RUN;
				}
				else
				{
					return ANIMATION_FUBEN_RUN;
				}
			}
		}

		public static string MOUNT_ANIMATION_NAME(string name)
		{
			// Returns the first entry, in list order, whose text ends with name. When no entry
			// matches, the fallback is the list's last entry.
			foreach (var animation_name in ANIMATION_MOUNT_ATTACKS)
			{
				if (animation_name.EndsWith(name))
				{
					return animation_name;
				}
			}

			return "zqshifa";
		}

	}
}
