// Unity engine stand-in (headless, written for this project): the player loop. Time moves a fixed 1/30 s
// a frame, never the wall clock, so runs repeat. The player program (stubs/Player) and the tests call
// Loop.Frame(); nothing else drives the game.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal MonoBehaviour m_Owner;
		internal object m_Wait;
		internal float m_ResumeTime;
		internal bool m_Done;
	}
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_Done = true;
		public bool isDone { get { return m_Done; } }
		/// <summary>
		/// Progress here is only 0 or 1. Unity reports partial progress while a load is running.
		/// </summary>
		public float progress { get { return m_Done ? 1f : 0f; } }
	}

	public static class Loop
	{
		public const float FrameTime = 1f / 30f;
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly HashSet<Component> s_Awoken = new HashSet<Component>();
		static readonly HashSet<Component> s_Started = new HashSet<Component>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<float, Action>> s_Delayed = new List<KeyValuePair<float, Action>>();
		static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();
		internal static readonly List<Object> pendingDestroy = new List<Object>();
		static readonly List<KeyValuePair<string, AsyncOperation>> s_SceneLoads = new List<KeyValuePair<string, AsyncOperation>>();
		static float s_FixedTime;

		/// <summary>True once Application.Quit has run OnApplicationQuit.</summary>
		public static bool quit { get; private set; }

		/// <summary>Forgets every object, behaviour and time: a new process, for tests that start the game again.</summary>
		public static void Reset()
		{
			foreach (GameObject go in GameObject.s_All.ToArray()) go.m_Destroyed = true;
			GameObject.s_All.Clear();
			s_Behaviours.Clear(); s_Awoken.Clear(); s_Started.Clear(); s_Coroutines.Clear(); s_Delayed.Clear();
			pendingDestroy.Clear(); s_SceneLoads.Clear();
			Time.Reset(); s_FixedTime = 0f; quit = false;
			Input.Reset();
			SceneManager.Reset();
		}

		internal static MethodInfo FindMethod(Type type, string name)
		{
			string key = type.FullName + ":" + name;
			MethodInfo m;
			if (s_Methods.TryGetValue(key, out m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (mi.Name == name && mi.GetParameters().Length <= 1) { m = mi; break; }
			s_Methods[key] = m;
			return m;
		}
		static void Call(Component c, string name, params object[] args)
		{
			MethodInfo m = FindMethod(c.GetType(), name);
			if (m == null) return;
			object r;
			try { r = m.Invoke(c, m.GetParameters().Length == 0 ? null : args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return; }
			if (r is IEnumerator && c is MonoBehaviour) StartCoroutine((MonoBehaviour)c, (IEnumerator)r);
		}

		internal static void ComponentAdded(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b == null) return;
			s_Behaviours.Add(b);
			if (c.gameObject.activeInHierarchy) ActiveChanged(c, true);
		}
		internal static void ActiveChanged(Component c, bool active)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b == null || b.m_Destroyed) return;
			if (active)
			{
				if (s_Awoken.Add(b)) Call(b, "Awake");
				if (b.enabled && !b.m_Destroyed && b.gameObject.activeInHierarchy) Call(b, "OnEnable");
			}
			else
			{
				if (b.enabled && s_Awoken.Contains(b)) Call(b, "OnDisable");
				s_Coroutines.RemoveAll(co => co.m_Owner == b);
			}
		}
		internal static void EnabledChanged(Behaviour c)
		{
			if (c is MonoBehaviour && c.gameObject.activeInHierarchy && s_Awoken.Contains(c)) Call(c, c.enabled ? "OnEnable" : "OnDisable");
		}
		internal static void ComponentRemoved(Component c, bool active)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b == null) return;
			if (active && b.enabled && s_Awoken.Contains(b)) Call(b, "OnDisable");
			if (s_Awoken.Contains(b)) Call(b, "OnDestroy");
			s_Behaviours.Remove(b); s_Awoken.Remove(b); s_Started.Remove(b);
			s_Coroutines.RemoveAll(co => co.m_Owner == b);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine();
			co.m_Owner = owner;
			co.m_Stack.Push(routine);
			Step(co);
			if (!co.m_Done) s_Coroutines.Add(co);
			return co;
		}
		static bool Ready(Coroutine co, bool endOfFrame)
		{
			object w = co.m_Wait;
			if (w is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame) return false;
			if (w is WaitForSeconds) return Time.time >= co.m_ResumeTime;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			if (w is Coroutine) return ((Coroutine)w).m_Done;
			return true;
		}
		static void Step(Coroutine co)
		{
			while (co.m_Stack.Count > 0)
			{
				IEnumerator top = co.m_Stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); co.m_Done = true; return; }
				if (!more) { co.m_Stack.Pop(); continue; }
				object cur = top.Current;
				if (cur is IEnumerator) { co.m_Stack.Push((IEnumerator)cur); continue; }
				co.m_Wait = cur;
				if (cur is WaitForSeconds) co.m_ResumeTime = Time.time + ((WaitForSeconds)cur).m_Seconds;
				return;
			}
			co.m_Done = true;
		}
		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in s_Coroutines.ToArray())
			{
				if (co.m_Done || co.m_Owner.m_Destroyed || !Ready(co, endOfFrame)) continue;
				Step(co);
			}
			s_Coroutines.RemoveAll(co => co.m_Done || co.m_Owner.m_Destroyed);
		}

		internal static void Delay(float seconds, Action action) { s_Delayed.Add(new KeyValuePair<float, Action>(Time.time + seconds, action)); }
		internal static AsyncOperation LoadScene(string name)
		{
			AsyncOperation op = new AsyncOperation();
			op.m_Done = false;
			s_SceneLoads.Add(new KeyValuePair<string, AsyncOperation>(name, op));
			return op;
		}

		static void Each(string method, Func<MonoBehaviour, bool> filter = null, params object[] args)
		{
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
				if (!b.m_Destroyed && b.isActiveAndEnabled && (filter == null || filter(b))) Call(b, method, args);
		}

		/// <summary>Runs one frame of the player loop.</summary>
		public static void Frame()
		{
			Time.Advance(FrameTime);
			while (s_FixedTime + Time.fixedDeltaTime <= Time.time)
			{
				s_FixedTime += Time.fixedDeltaTime;
				Time.Fixed(true);
				Each("FixedUpdate");
				Time.Fixed(false);
			}
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
				if (!b.m_Destroyed && b.isActiveAndEnabled && s_Started.Add(b)) Call(b, "Start");
			Each("Update", b => s_Started.Contains(b));
			RunCoroutines(false);
			foreach (KeyValuePair<float, Action> d in s_Delayed.ToArray())
				if (d.Key <= Time.time) { s_Delayed.Remove(d); d.Value(); }
			Each("LateUpdate", b => s_Started.Contains(b));
			// A queued load finishes all at once in the next Frame after LateUpdate, one load per
			// frame. Unity loads in the background across frames.
			if (s_SceneLoads.Count > 0)
			{
				KeyValuePair<string, AsyncOperation> load = s_SceneLoads[0];
				s_SceneLoads.RemoveAt(0);
				SceneManager.Load(load.Key);
				load.Value.m_Done = true;
			}
			// OnGUI runs once per frame here. Unity calls it once for each GUI event, with at
			// least a layout pass and a repaint pass every frame.
			Each("OnGUI");
			RunCoroutines(true);
			while (pendingDestroy.Count > 0)
			{
				Object[] all = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (Object o in all) o.DestroyNow();
			}
			Input.EndFrame();
		}

		/// <summary>Destroys every object that is not kept, as a Single scene load does.</summary>
		internal static void UnloadScene()
		{
			foreach (GameObject go in GameObject.s_All.ToArray())
				if (go.transform.parent == null && !go.m_Keep && !go.m_Destroyed) go.DestroyNow();
		}

		/// <summary>The platform pauses or resumes the application.</summary>
		public static void Pause(bool paused) { Each("OnApplicationPause", null, paused); }

		internal static void Quit()
		{
			if (quit) return;
			foreach (MonoBehaviour b in s_Behaviours.ToArray()) if (!b.m_Destroyed) Call(b, "OnApplicationQuit");
			quit = true;
		}
	}
}
