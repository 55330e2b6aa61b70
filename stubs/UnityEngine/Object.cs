// Unity engine stand-in (headless, written for this project): objects, the GameObject/Component/Transform
// hierarchy, blank placeholders for assets that are not shipped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideAndDontSave = 61, DontSave = 52 }
	public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
	public enum Space { World, Self }
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Object
	{
		static int s_NextId = 1;
		internal bool m_Destroyed;
		readonly int m_Id = s_NextId++;
		string m_Name = "";
		public virtual string name { get { return m_Name; } set { m_Name = value; } }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }
		public override bool Equals(object o) { return o is Object ? ReferenceEquals(this, o) || (IsNull(this) && IsNull((Object)o)) : o == null && IsNull(this); }
		public override int GetHashCode() { return m_Id; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }
		public static bool operator ==(Object a, Object b) { bool na = IsNull(a), nb = IsNull(b); return na || nb ? na && nb : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			if (t > 0f) { Loop.Delay(t, () => Destroy(obj)); return; }
			Loop.pendingDestroy.Add(obj);
		}
		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
		/// <summary>
		/// The allowDestroyingAssets argument is ignored here, so assets are destroyed like any
		/// other object. Unity refuses to destroy an asset unless that flag is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (!IsNull(obj)) obj.DestroyNow(); }
		public static void DestroyObject(Object obj) { Destroy(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// When given a child object, this stub marks the child's root to be kept. Unity only
			// applies DontDestroyOnLoad to root GameObjects and warns when given a child.
			if (go != null) go.transform.root.gameObject.m_Keep = true;
		}
		internal virtual void DestroyNow() { m_Destroyed = true; }

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			T t = Instantiate(original);
			GameObject go = t as GameObject ?? (t as Component)?.gameObject;
			if (go != null) go.transform.SetParent(parent, worldPositionStays);
			return t;
		}
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			T t = Instantiate(original);
			GameObject go = t as GameObject ?? (t as Component)?.gameObject;
			if (go != null) { go.transform.position = position; go.transform.rotation = rotation; }
			return t;
		}
		public static Object Instantiate(Object original)
		{
			if (original is GameObject) return GameObject.Clone((GameObject)original);
			if (original is Component) { Component c = (Component)original; return GameObject.Clone(c.gameObject).GetComponent(c.GetType()); }
			Object copy = (Object)original.MemberwiseClone();
			copy.m_Destroyed = false;
			copy.name = original.name + "(Clone)";
			return copy;
		}
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Instantiate<Object>(original, position, rotation); }

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type)
		{
			foreach (GameObject go in GameObject.s_All)
				if (go.activeInHierarchy) foreach (Component c in go.m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
			return null;
		}
	}

	public class GameObject : Object
	{
		internal static readonly List<GameObject> s_All = new List<GameObject>();
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_Active = true, m_Keep, m_Placeholder, m_Asset;
		readonly Transform m_Transform;
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";
		public bool isStatic { get; set; }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type t in components) AddComponent(t);
		}
		internal GameObject(string name, bool placeholder, bool asset = false)
		{
			this.name = name;
			m_Placeholder = placeholder;
			m_Asset = asset;
			// Every GameObject here gets a RectTransform as its transform. In Unity, a plain
			// GameObject gets an ordinary Transform, and only UI objects get a RectTransform.
			m_Transform = new RectTransform();
			m_Transform.Attach(this);
			m_Components.Add(m_Transform);
			if (!asset) s_All.Add(this);
		}
		/// <summary>A blank prefab asset (outside the scene) that stands for one that is not shipped.</summary>
		public static GameObject Placeholder(string name) { return new GameObject(name, true, true); }
		internal bool IsPlaceholder { get { for (Transform t = m_Transform; t != null; t = t.parent) if (t.gameObject.m_Placeholder) return true; return false; } }

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return m_Active; } }
		public bool activeInHierarchy { get { return !m_Destroyed && !m_Asset && m_Active && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy); } }
		public void SetActive(bool value)
		{
			if (m_Active == value) return;
			bool was = activeInHierarchy;
			m_Active = value;
			if (was != activeInHierarchy) m_Transform.ActiveChanged(!was);
		}
		public bool CompareTag(string t) { return tag == t; }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			// There is no DisallowMultipleComponent or RequireComponent check here, so a duplicate
			// is always added. Unity refuses a second copy of a component marked
			// DisallowMultipleComponent, and adds any required components first.
			Component c = (Component)Activator.CreateInstance(type, true);
			c.Attach(this);
			m_Components.Add(c);
			Loop.ComponentAdded(c);
			return c;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
			// On a placeholder or its children, a missing concrete component is created and
			// returned. Its null public GameObject fields are filled with new placeholders. Unity
			// would return null instead.
			if (!IsPlaceholder || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface) return null;
			Component added = AddComponent(type);
			foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
				if (f.FieldType == typeof(GameObject) && f.GetValue(added) == null) f.SetValue(added, Placeholder(f.Name));
			return added;
		}
		public Component GetComponent(string type)
		{
			foreach (Component c in m_Components) if (c.GetType().Name == type && !c.m_Destroyed) return c;
			return null;
		}
		public T[] GetComponents<T>() { return m_Transform.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return m_Transform.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return m_Transform.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return m_Transform.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_Transform.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return m_Transform.GetComponentInParent<T>(); }

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			foreach (Component c in m_Components.ToArray())
			{
				if (!(c is MonoBehaviour) || c.m_Destroyed) continue;
				MethodInfo m = Loop.FindMethod(c.GetType(), methodName);
				if (m == null) continue;
				// The options argument is ignored, so nothing is reported when no receiver exists.
				// With RequireReceiver, Unity logs an error when no component has the method.
				m.Invoke(c, m.GetParameters().Length == 0 ? null : new object[] { value });
			}
		}
		public void BroadcastMessage(string methodName, object value) { foreach (Transform t in m_Transform.GetComponentsInChildren<Transform>(true)) t.gameObject.SendMessage(methodName, value); }

		public static GameObject Find(string name)
		{
			if (name.Contains("/")) { foreach (GameObject go in s_All) if (go.transform.parent == null && go.activeInHierarchy) { Transform t = go.transform.Find(name); if (t != null) return t.gameObject; } }
			foreach (GameObject go in s_All) if (go.name == name && go.activeInHierarchy) return go;
			return null;
		}
		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in s_All) if (go.tag == tag && go.activeInHierarchy) return go;
			return null;
		}
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			// This stub adds only a MeshFilter and a MeshRenderer, with no mesh or collider.
			// Unity's CreatePrimitive also assigns the primitive's mesh and adds a matching
			// collider (no collider for a Quad in some versions, though a Cube gets a
			// BoxCollider).
			GameObject go = new GameObject(type.ToString());
			go.AddComponent<MeshFilter>();
			go.AddComponent<MeshRenderer>();
			return go;
		}

		internal override void DestroyNow()
		{
			if (m_Destroyed) return;
			for (int i = m_Transform.childCount - 1; i >= 0; i--) m_Transform.GetChild(i).gameObject.DestroyNow();
			bool active = activeInHierarchy;
			foreach (Component c in m_Components.ToArray()) c.Remove(active);
			m_Transform.SetParent(null);
			m_Destroyed = true;
			s_All.Remove(this);
		}

		internal static GameObject Clone(GameObject original)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = CloneTree(original, map);
			copy.name = original.name + "(Clone)";
			foreach (Object o in map.Values)
			{
				Component c = o as Component;
				if (c == null || c is Transform) continue;
				for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						object v = f.GetValue(c);
						Object target;
						if (v is Object && map.TryGetValue((Object)v, out target)) f.SetValue(c, target);
						else if (v is Events.UnityEventBase) f.SetValue(c, Activator.CreateInstance(v.GetType()));
						else if (v is IList && v.GetType().IsGenericType && !f.IsInitOnly) f.SetValue(c, Activator.CreateInstance(v.GetType(), v));
					}
			}
			bool active = copy.activeInHierarchy;
			foreach (Object o in map.Values) if (o is Component && !(o is Transform)) Loop.ComponentAdded((Component)o);
			return copy;
		}
		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(src.name, src.m_Placeholder);
			go.m_Active = src.m_Active; go.layer = src.layer; go.tag = src.tag;
			map[src] = go;
			src.m_Transform.CopyTo(go.m_Transform);
			map[src.m_Transform] = go.m_Transform;
			foreach (Component c in src.m_Components)
			{
				if (c is Transform || c.m_Destroyed) continue;
				Component cc = c.CloneFor(go);
				go.m_Components.Add(cc);
				map[c] = cc;
			}
			for (int i = 0; i < src.m_Transform.childCount; i++)
				CloneTree(src.m_Transform.GetChild(i).gameObject, map).m_Transform.SetParent(go.m_Transform, false);
			return go;
		}
	}

	public class Component : Object
	{
		GameObject m_GameObject;
		internal void Attach(GameObject go) { m_GameObject = go; }
		internal Component CloneFor(GameObject go)
		{
			Component c = (Component)MemberwiseClone();
			c.m_Destroyed = false;
			c.m_GameObject = go;
			c.OnCloned();
			return c;
		}
		internal virtual void OnCloned() { }
		internal void Remove(bool active)
		{
			Loop.ComponentRemoved(this, active);
			m_Destroyed = true;
			m_GameObject.m_Components.Remove(this);
		}
		internal override void DestroyNow()
		{
			if (m_Destroyed) return;
			if (this is Transform) { m_GameObject.DestroyNow(); return; }
			Remove(m_GameObject.activeInHierarchy);
		}
		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject.transform; } }
		public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }
		public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }
		public bool CompareTag(string t) { return m_GameObject.tag == t; }
		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
		public Component GetComponent(string type) { return m_GameObject.GetComponent(type); }
		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in m_GameObject.m_Components) if (c is T && !c.m_Destroyed) list.Add((T)(object)c);
			return list.ToArray();
		}
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		/// <summary>On a placeholder with no T below, T is added to the object itself, as GetComponent does.</summary>
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : gameObject.IsPlaceholder ? GetComponent<T>() : default(T);
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			Collect(transform, includeInactive, list);
			return list.ToArray();
		}
		static void Collect<T>(Transform t, bool includeInactive, List<T> list)
		{
			if (!includeInactive && !t.gameObject.activeInHierarchy) return;
			foreach (Component c in t.gameObject.m_Components) if (c is T && !c.m_Destroyed) list.Add((T)(object)c);
			for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), includeInactive, list);
		}
		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parent)
				foreach (Component c in t.gameObject.m_Components) if (c is T && !c.m_Destroyed) return (T)(object)c;
			return default(T);
		}
		public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { m_GameObject.SendMessage(methodName, value); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { m_GameObject.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName, object value) { m_GameObject.BroadcastMessage(methodName, value); }
	}

	public class Transform : Component, IEnumerable
	{
		Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		Vector3 m_LocalPosition = Vector3.zero, m_LocalScale = Vector3.one;
		Quaternion m_LocalRotation = Quaternion.identity;

		internal virtual void CopyTo(Transform t) { t.m_LocalPosition = m_LocalPosition; t.m_LocalRotation = m_LocalRotation; t.m_LocalScale = m_LocalScale; }

		public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == m_Parent) return;
			Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
			bool was = gameObject.activeInHierarchy;
			if (m_Parent != null) m_Parent.m_Children.Remove(this);
			m_Parent = p;
			if (p != null) p.m_Children.Add(this);
			if (worldPositionStays)
			{
				position = pos; rotation = rot;
				Vector3 ps = p != null ? p.lossyScale : Vector3.one;
				m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			if (!m_Destroyed && was != gameObject.activeInHierarchy) ActiveChanged(!was);
		}
		static float Div(float a, float b) { return b == 0f ? a : a / b; }
		internal void ActiveChanged(bool active)
		{
			foreach (Component c in gameObject.m_Components.ToArray()) Loop.ActiveChanged(c, active);
			foreach (Transform t in m_Children.ToArray()) if (t.gameObject.m_Active) t.ActiveChanged(active);
		}
		public Transform root { get { Transform t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
		public int childCount { get { return m_Children.Count; } }
		public Transform GetChild(int index) { return m_Children[index]; }
		public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }
		public void SetSiblingIndex(int index)
		{
			if (m_Parent == null) return;
			m_Parent.m_Children.Remove(this);
			m_Parent.m_Children.Insert(Math.Max(0, Math.Min(index, m_Parent.m_Children.Count)), this);
		}
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
		public void DetachChildren() { foreach (Transform t in m_Children.ToArray()) t.SetParent(null); }

		/// <summary>Finds a child by name or by a path "a/b"; under a placeholder a missing child is made.</summary>
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t.m_Children) if (c.name == part && !c.m_Destroyed) { next = c; break; }
				if (next == null)
				{
					if (!t.gameObject.IsPlaceholder) return null;
					next = new GameObject(part).transform;
					next.SetParent(t, false);
				}
				t = next;
			}
			return t;
		}
		public Transform FindChild(string n) { return Find(n); }

		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
		public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { m_LocalRotation = Quaternion.Euler(value); } }
		public Vector3 position
		{
			get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
			set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
			set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 s = lossyScale, v = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
		}
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public void Translate(Vector3 v) { Translate(v, Space.Self); }
		public void Translate(Vector3 v, Space space) { position += space == Space.Self ? TransformDirection(v) : v; }
		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }
		public void Rotate(Vector3 euler) { Rotate(euler, Space.Self); }
		public void Rotate(Vector3 euler, Space space)
		{
			Quaternion q = Quaternion.Euler(euler);
			if (space == Space.Self) m_LocalRotation = m_LocalRotation * q; else rotation = q * rotation;
		}
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
		public void Rotate(Vector3 axis, float angle) { m_LocalRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis); }
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
		public void LookAt(Transform target) { LookAt(target.position); }
		public void LookAt(Vector3 target) { LookAt(target, Vector3.up); }
		public void LookAt(Vector3 target, Vector3 up) { Vector3 d = target - position; if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, up); }
	}

	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		/// <summary>
		/// The rect is built from sizeDelta and pivot alone, with anchors ignored. Unity also takes
		/// the parent's size into account when the anchors are apart.
		/// </summary>
		public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }
		internal override void CopyTo(Transform t)
		{
			base.CopyTo(t);
			RectTransform r = t as RectTransform;
			if (r == null) return;
			r.sizeDelta = sizeDelta; r.pivot = pivot; r.anchorMin = anchorMin; r.anchorMax = anchorMax;
		}
		public void GetWorldCorners(Vector3[] corners)
		{
			Rect r = rect;
			corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin)); corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
			corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax)); corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
		}
		public enum Axis { Horizontal, Vertical }
	}

	public class Behaviour : Component
	{
		bool m_Enabled = true;
		public bool enabled
		{
			get { return m_Enabled; }
			set { if (m_Enabled == value) return; m_Enabled = value; Loop.EnabledChanged(this); }
		}
		public bool isActiveAndEnabled { get { return m_Enabled && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return Loop.StartCoroutine(this, routine); }
	}

	public sealed class DisallowMultipleComponent : Attribute { }
	public sealed class HideInInspector : Attribute { }
}
