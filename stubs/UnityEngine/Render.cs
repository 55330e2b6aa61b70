// Unity engine stand-in (headless, written for this project): camera projection and flat-ground physics
// (real maths), and blank renderers, textures, audio and animation that only keep their state.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public static Camera main { get { GameObject go = GameObject.FindGameObjectWithTag("MainCamera"); return go != null ? go.GetComponent<Camera>() : null; } }
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public int cullingMask { get; set; } = -1;
		/// <summary>
		/// Set once from the screen size when the camera is made, so it does not follow later
		/// Screen changes as Unity's default aspect does.
		/// </summary>
		public float aspect { get; set; } = (float)Screen.width / Screen.height;
		public CameraClearFlags clearFlags { get; set; }
		public RenderingPath renderingPath { get; set; }
		public Color backgroundColor { get; set; }
		public bool hdr { get; set; }
		public Rect pixelRect { get; set; }
		public RenderTexture targetTexture { get; set; }
		float Focal { get { return Screen.height * 0.5f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float z = v.z == 0f ? 0.0001f : v.z;
			return new Vector3(Screen.width * 0.5f + v.x * Focal / z, Screen.height * 0.5f + v.y * Focal / z, v.z);
		}
		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 s = WorldToScreenPoint(p);
			return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);
		}
		public Ray ScreenPointToRay(Vector3 s)
		{
			Vector3 dir = new Vector3(s.x - Screen.width * 0.5f, s.y - Screen.height * 0.5f, Focal);
			return new Ray(transform.position, transform.rotation * dir.normalized);
		}
	}

	public enum CameraClearFlags { Skybox = 1, Color = 2, Depth = 3, Nothing = 4 }
	public enum RenderingPath { UsePlayerSettings = -1, VertexLit, Forward, DeferredLighting }

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
	}

	/// <summary>The world is a flat ground at height 0: a ray meets it or nothing.</summary>
	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask); }
		/// <summary>
		/// Unlike Unity, no collider is tested and layerMask is ignored: the only thing a ray can
		/// hit is the plane y = 0. From (0, 10, 0) straight down, d = 10, so the hit is at the
		/// origin unless maxDistance is below 10.
		/// </summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			direction = direction.normalized;
			if (direction.y == 0f || origin.y * direction.y > 0f) return false;
			float d = -origin.y / direction.y;
			if (d > maxDistance) return false;
			hitInfo = new RaycastHit { point = origin + direction * d, normal = Vector3.up, distance = d };
			return true;
		}
		/// <summary>
		/// Only the lower end point casts a ray, reaching radius further, and the radius is taken
		/// off the distance; Unity sweeps the whole capsule against colliders.
		/// </summary>
		public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			Vector3 low = point1.y < point2.y ? point1 : point2;
			bool hit = Raycast(low, direction, out hitInfo, maxDistance + radius, layerMask);
			if (hit) hitInfo = new RaycastHit { point = hitInfo.point, normal = hitInfo.normal, distance = Mathf.Max(0f, hitInfo.distance - radius) };
			return hit;
		}
	}

	/// <summary>The whole ground is walkable: a sample meets it straight below or above.</summary>
	public static class NavMesh
	{
		public const int AllAreas = -1;
		/// <summary>
		/// areaMask is ignored and the point drops straight onto the ground: (3, 2, 5) gives (3, 0,
		/// 5) at distance 2, so a maxDistance of 1 returns false.
		/// </summary>
		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			hit = new NavMeshHit { position = new Vector3(sourcePosition.x, 0f, sourcePosition.z), distance = Mathf.Abs(sourcePosition.y), hit = true };
			hit.hit = hit.distance <= maxDistance;
			return hit.hit;
		}
	}
	public struct NavMeshHit
	{
		public Vector3 position { get; set; }
		public float distance { get; set; }
		public bool hit { get; set; }
	}
	public class NavMeshAgent : Behaviour { }

	public static class GeometryUtility
	{
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			Vector3 p = camera.transform.position, f = camera.transform.forward;
			Plane[] planes = new Plane[6];
			float half = camera.fieldOfView * 0.5f, halfH = Mathf.Atan(Mathf.Tan(half * Mathf.Deg2Rad) * camera.aspect) * Mathf.Rad2Deg;
			Quaternion r = camera.transform.rotation;
			planes[0] = new Plane(r * (Quaternion.AngleAxis(halfH, Vector3.up) * Vector3.right), p);
			planes[1] = new Plane(r * (Quaternion.AngleAxis(-halfH, Vector3.up) * Vector3.left), p);
			planes[2] = new Plane(r * (Quaternion.AngleAxis(-half, Vector3.right) * Vector3.down), p);
			planes[3] = new Plane(r * (Quaternion.AngleAxis(half, Vector3.right) * Vector3.up), p);
			planes[4] = new Plane(f, p + f * camera.nearClipPlane);
			planes[5] = new Plane(-f, p + f * camera.farClipPlane);
			return planes;
		}
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			foreach (Plane pl in planes)
			{
				Vector3 n = pl.normal, e = bounds.extents;
				float r = e.x * Mathf.Abs(n.x) + e.y * Mathf.Abs(n.y) + e.z * Mathf.Abs(n.z);
				if (pl.GetDistanceToPoint(bounds.center) < -r) return false;
			}
			return true;
		}
	}
	public static class StaticBatchingUtility { public static void Combine(GameObject[] gos, GameObject staticBatchRoot) { } }
	public static class GUIUtility { public static void RotateAroundPivot(float angle, Vector2 pivotPoint) { } }
	public enum EventType { MouseDown, MouseUp, MouseDrag, KeyDown, KeyUp, Repaint = 7, Layout = 8 }
	/// <summary>The OnGUI event: headless, every OnGUI call is a repaint.</summary>
	public class Event
	{
		public static Event current { get; } = new Event();
		public EventType type { get { return EventType.Repaint; } }
	}

	public static class LayerMask
	{
		static readonly List<string> s_Layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
		/// <summary>
		/// Unity returns -1 for a name no layer has; this stub adds the name as a new layer and
		/// returns its index.
		/// </summary>
		public static int NameToLayer(string layerName)
		{
			int i = s_Layers.IndexOf(layerName);
			if (i < 0) { s_Layers.Add(layerName); i = s_Layers.Count - 1; }
			return i;
		}
		public static int GetMask(params string[] layerNames) { int m = 0; foreach (string n in layerNames) m |= 1 << NameToLayer(n); return m; }
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public class Texture2D : Texture
	{
		internal Texture2D() { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { this.format = format; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear) : this(width, height) { this.format = format; }
		/// <summary>
		/// Returns true without reading the data, and width and height stay as they were; Unity
		/// resizes the texture to the image.
		/// </summary>
		public bool LoadImage(byte[] data) { return true; }
		public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
		public Color[] GetPixels() { return new Color[width * height]; }
		public void SetPixels(Color[] colors) { }
		public Color GetPixelBilinear(float u, float v) { return Color.clear; }
		public Color GetPixel(int x, int y) { return Color.clear; }
		public void SetPixel(int x, int y, Color color) { }
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
	}
	public enum RenderTextureFormat { ARGB32, Depth, RGB565, Default = 7 }
	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
		public bool Create() { return true; }
		public void Release() { }
		public void DiscardContents() { }
	}
	public static class SystemInfo
	{
		public static bool supportsRenderTextures { get { return false; } }
		public static bool SupportsRenderTextureFormat(RenderTextureFormat format) { return false; }
	}
	public class Sprite : Object
	{
		public Texture2D texture { get; set; }
		public Rect rect { get; set; }
	}
	public class Font : Object { }
	public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }
	public class Mesh : Object
	{
		public Bounds bounds { get; set; }
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public void Clear() { vertices = new Vector3[0]; uv = new Vector2[0]; }
		public void MarkDynamic() { }
		public void SetIndices(int[] indices, MeshTopology topology, int submesh) { }
	}
	public class Shader : Object
	{
		/// <summary>
		/// Any name gives a new shader here; Unity returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
		public static void WarmupAllShaders() { }
	}
	public class Material : Object
	{
		readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
		public Material(Shader shader) { this.shader = shader; }
		/// <summary>
		/// Copies only the shader and main texture. Color and the values set by SetFloat, SetColor
		/// and SetTexture are not carried over, unlike Unity's copy.
		/// </summary>
		public Material(Material source) { shader = source.shader; mainTexture = source.mainTexture; }
		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }
		public Color color { get; set; } = Color.white;
		public void SetFloat(string name, float value) { m_Values[name] = value; }
		public void SetColor(string name, Color value) { m_Values[name] = value; }
		public void SetTexture(string name, Texture value) { m_Values[name] = value; }
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public bool isVisible { get { return false; } }
		public Material material { get; set; }
		public Material sharedMaterial { get { return material; } set { material = value; } }
		public Material[] sharedMaterials { get; set; } = new Material[0];
		public Material[] materials { get { return sharedMaterials; } set { sharedMaterials = value; } }
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
		public bool receiveShadows { get; set; }
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
	}
	public class MeshFilter : Component { public Mesh mesh { get; set; } public Mesh sharedMesh { get; set; } }
	public class Collider : Component { public bool enabled { get; set; } = true; }
	public class BoxCollider : Collider { public Vector3 size { get; set; } public Vector3 center { get; set; } }
	public class MeshCollider : Collider { public Mesh sharedMesh { get; set; } }
	public class Rigidbody : Component { public bool isKinematic { get; set; } }
	public class CharacterController : Collider
	{
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public Vector3 center { get; set; }
		public float slopeLimit { get; set; }
		public float stepOffset { get; set; }
		/// <summary>Moves the unit; flat ground holds nothing back.</summary>
		public CollisionFlags Move(Vector3 motion) { transform.position += motion; return CollisionFlags.None; }
	}
	public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }
	public class Light : Behaviour { public Color color { get; set; } }
	public class ParticleSystem : Component
	{
		public struct Particle { public Vector3 position { get; set; } public Vector3 velocity { get; set; } }
		public float startSpeed { get; set; } = 5f;
		public float startSize { get; set; } = 1f;
		public float startLifetime { get; set; } = 5f;
		public float gravityModifier { get; set; }
		public int maxParticles { get; set; } = 1000;
		public int GetParticles(Particle[] particles) { return 0; }
		public void SetParticles(Particle[] particles, int size) { }
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void Clear() { }
	}
	public static class RenderSettings
	{
		public static Material skybox { get; set; }
		public static Color fogColor { get; set; }
	}
	public class DetailPrototype { public Texture2D prototypeTexture { get; set; } }
	public class Terrain : Behaviour { public TerrainData terrainData { get; set; } = new TerrainData(); }
	public class TerrainData : Object
	{
		public SplatPrototype[] splatPrototypes { get; set; } = new SplatPrototype[0];
		public DetailPrototype[] detailPrototypes { get; set; } = new DetailPrototype[0];
		public void SetAlphamaps(int x, int y, float[,,] map) { }
	}
	public class SplatPrototype
	{
		public Texture2D texture { get; set; }
		public Texture2D normalMap { get; set; }
		public Vector2 tileSize { get; set; }
		public Vector2 tileOffset { get; set; }
	}

	public class AudioClip : Object { public float length { get { return 0f; } } }
	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public float maxDistance { get; set; } = 500f;
		public bool isPlaying { get; private set; }
		/// <summary>
		/// Stays true until Stop, since no clip ever ends here; in Unity isPlaying turns false when
		/// a non-looping clip finishes.
		/// </summary>
		public void Play() { isPlaying = clip != null; }
		public void Stop() { isPlaying = false; }
	}

	public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
	public class AnimationEvent
	{
		public float time { get; set; }
		public string functionName { get; set; }
		public int intParameter { get; set; }
	}
	public class AnimationClip : Object
	{
		internal readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();
		public float length { get; set; } = 1f;
		public WrapMode wrapMode { get; set; }
		public void AddEvent(AnimationEvent evt) { m_Events.Add(evt); }
		public AnimationEvent[] events { get { return m_Events.ToArray(); } }
	}
	public class AnimationState
	{
		public string name { get; internal set; }
		public AnimationClip clip { get; internal set; }
		public float speed { get; set; } = 1f;
		// while it plays, its time runs with the game's time
		float m_Time, m_Since = -1f;
		public float time
		{
			get { return m_Since < 0f ? m_Time : m_Time + (Time.time - m_Since) * speed; }
			set { m_Time = value; if (m_Since >= 0f) m_Since = Time.time; }
		}
		public float length { get { return clip.length; } }
		public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }
		public WrapMode wrapMode { get; set; }
		public bool enabled
		{
			get { return m_Since >= 0f; }
			set { if (value == enabled) return; m_Time = time; m_Since = value ? Time.time : -1f; }
		}
	}
	/// <summary>Keeps its clips' state: which plays, for how long. Nothing is animated.</summary>
	public class Animation : Behaviour, IEnumerable
	{
		readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();
		internal override void OnCloned() { }
		public AnimationClip clip { get; set; }
		public WrapMode wrapMode { get; set; }
		/// <summary>
		/// An unknown name makes an empty one-second clip state here, where Unity's indexer gives
		/// null; so Play succeeds for any name.
		/// </summary>
		public AnimationState this[string name] { get { AnimationState s; if (!m_States.TryGetValue(name, out s)) AddClip(new AnimationClip { name = name }, name); return m_States[name]; } }
		public void AddClip(AnimationClip c, string newName) { m_States[newName] = new AnimationState { name = newName, clip = c, wrapMode = c.wrapMode }; }
		public AnimationClip GetClip(string name) { AnimationState s; return m_States.TryGetValue(name, out s) ? s.clip : null; }
		public bool Play() { return clip != null && Play(clip.name); }
		public bool Play(string name)
		{
			foreach (AnimationState s in m_States.Values) s.enabled = false;
			AnimationState st = this[name];
			st.enabled = true; st.time = 0f;
			return true;
		}
		public void CrossFade(string name) { Play(name); }
		public void CrossFade(string name, float fadeLength) { Play(name); }
		public bool IsPlaying(string name) { AnimationState s; return m_States.TryGetValue(name, out s) && s.enabled; }
		public bool isPlaying { get { foreach (AnimationState s in m_States.Values) if (s.enabled) return true; return false; } }
		public void Stop() { foreach (AnimationState s in m_States.Values) s.enabled = false; }
		public IEnumerator GetEnumerator() { return new List<AnimationState>(m_States.Values).GetEnumerator(); }
	}
	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();
		public float speed { get; set; } = 1f;
		public void SetBool(string name, bool value) { m_Params[name] = value; }
		public void SetTrigger(string name) { m_Params[name] = true; }
		public void SetFloat(string name, float value) { m_Params[name] = value; }
		public void Play(string stateName) { m_Params["state"] = stateName; }
	}

	public class GUIStyleState { public Color textColor { get; set; } public Texture2D background { get; set; } }
	public class GUIContent
	{
		public string text { get; set; }
		public GUIContent(string text) { this.text = text; }
	}
	public class GUIStyle
	{
		public GUIStyle() { }
		public GUIStyle(GUIStyle other) { fontSize = other.fontSize; font = other.font; alignment = other.alignment; normal = new GUIStyleState { textColor = other.normal.textColor }; }
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public int fontSize { get; set; } = 14;
		public Font font { get; set; }
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public bool wordWrap { get; set; }
		public bool richText { get; set; }
		/// <summary>
		/// A rough measure, not Unity's font metrics: "abc" at size 14 is 25.2 by 16.8.
		/// </summary>
		public Vector2 CalcSize(GUIContent content) { return new Vector2((content.text ?? "").Length * fontSize * 0.6f, fontSize * 1.2f); }
	}
	/// <summary>Immediate-mode drawing: nothing is drawn.</summary>
	public static class GUI
	{
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static Color color { get; set; } = Color.white;
		public static int depth { get; set; }
		public static void DrawTexture(Rect position, Texture image) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }
		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		/// <summary>
		/// Never reports a click, so code behind a GUI button does not run here.
		/// </summary>
		public static bool Button(Rect position, string text) { return false; }
	}
	public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
