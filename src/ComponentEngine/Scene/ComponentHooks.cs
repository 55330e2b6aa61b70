/*
 * Static hooks through which the engine reaches game-side fonts, text sizes, resource directories,
 * loaders, terrain and screen helpers, logging and drawing. Every member is a plain static value
 * or delegate assigned from outside. Delegates stay null until they are assigned, and invoking a
 * null delegate throws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using AssetEngine;

namespace ComponentEngine
{
	// 引擎取游戏的配置, 资源, 工具与日志的入口; 由 Control.InitComponentEngine 填入
	public static class ComponentConfig
	{
		public const float ALERT_RADIUS_IN_FUBEN = 10f;	// 副本中怪物的警戒半径

		public static Font commonFont;
		public static int MasterNameSize;
		public static int OtherPlayerNameSize;
		public static int LocalPlayerNameSize;
		public static int CampNameSize;
		public static int MsgBubbleSize;
		public static int MyTextViewSize;
		public static Texture2D MsgBubbleBgTex;
		public static bool isSupportShadow;
		public static string language;
		/// <summary>
		/// Volume defaults to full until it is set.
		/// </summary>
		public static float fSoundVolume = 1f;
		public static bool EXTERNAL_RES;
	}

	public static class ComponentResource
	{
		/// <summary>
		/// Width and height are passed with the icon id; the two flags default to false.
		/// </summary>
		public delegate Texture2D GetIconDelegate(string id, int w, int h, bool minmip = false, bool istexture = false);

		public static Func<int, string> GetResourceName;
		public static GetIconDelegate GetIcon;
		public static Action<string> FreeIcon;
		public static Func<string, string, Texture2D> LoadUI;
		public static Func<string, GameObject> GetPrefab;

		public static string R_DIR;
		public static string S_DIR;
		public static string I_DIR;
		public static string AI_DIR;
		public static string SKILL_DIR;
		public static string IMAGE_DIR;
		public static string AUDIO_DIR;
		public static string DAT_DIR;
		public static string ACTOR_DIR;
		public static string SCENE_DIR;
		public static string EFFECT_DIR;
		public static string GUIDE_DIR;
	}

	public static class ComponentUtils
	{
		/// <summary>
		/// The position is passed by ref so the implementation can change it; the bool reports
		/// success.
		/// </summary>
		public delegate bool TerrainPosDelegate(ref Vector3 pos, float radius);
		public delegate bool WorldToScreenDelegate(Vector3 pos, ref Rect rect);
		public delegate void EnumNodeDelegate(Transform parent, ref Dictionary<string, Transform> nodes);
		/// <summary>
		/// crit is passed by ref so the color choice can also change the crit flag.
		/// </summary>
		public delegate int CombatPromptColorDelegate(bool local, bool same_camp, bool dodge, bool hurt, ref bool crit);

		public static Func<IAssetEvent, string, bool> LoadAsset;
		public static Action<string, bool> UnLoadAsset;
		/// <summary>
		/// Scale factors default to 1, meaning no scaling until they are set.
		/// </summary>
		public static float imageScaleX = 1f;
		public static float imageScaleY = 1f;
		public static Vector2 gui_scale = Vector2.one;
		public static Func<string, Camera, Vector3, GUIStyle, Rect> GetStringRect;
		public static Func<float, float, Camera, Vector3, Rect> GetRect;
		public static Action<Transform, float> ZoomGameObject;
		public static TerrainPosDelegate GetTerrainPos;
		public static WorldToScreenDelegate GetWorldToScreenPoint;
		public static Func<GameObject, string, GameObject> FindGameObjectInChilds;
		public static Func<GameObject, string, GameObject> GetBodyBone;
		public static EnumNodeDelegate EnumNode;
		public static Func<float, float> TweenExpoEaseOut;
		public static CombatPromptColorDelegate GetCombatPromptColor;
	}

	public static class ComponentDebuger
	{
		public static Action<string> Log;
		public static Action<string> LogError;
		public static Action<string> LogWarning;
	}

	public static class ComponentGraphics
	{
		public static Action<Rect, Texture> DrawScaleTexture;
	}
}
