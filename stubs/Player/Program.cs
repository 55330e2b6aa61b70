// The player stand-in: does the host's part of starting the game (what the start scene "denglu" holds:
// a GameObject with Control, its eventSystemObject with an EventSystem, its logoBgObject), runs the
// engine stand-in's loop, and takes a player's touches as typed commands, one a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Session
{
	readonly TextWriter output;

	/// <summary>Starts the game as the host does, with its record kept in saveDir.</summary>
	public Session(string saveDir, int seed, TextWriter output)
	{
		this.output = output;
		Loop.Reset();
		if (saveDir != null) Application.persistentDataPath = saveDir;
		UnityEngine.Random.InitState(seed);
		GameObject camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		GameObject eventSystem = new GameObject("EventSystem");
		eventSystem.AddComponent<EventSystem>();
		GameObject logoBg = new GameObject("LogoBg");
		GameObject control = new GameObject("Control");
		Type type = Type.GetType("Control, Game");
		if (type == null) return;
		control.SetActive(false);
		Component c = control.AddComponent(type);
		type.GetField("eventSystemObject").SetValue(c, eventSystem);
		type.GetField("logoBgObject").SetValue(c, logoBg);
		control.SetActive(true);
	}

	static IEnumerable<GameObject> All()
	{
		foreach (GameObject go in GameObject.s_All.ToArray()) if (go) yield return go;
	}
	public static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

	/// <summary>An object by its path from a root, or else the first active one whose path ends with it;
	/// "name#N" is the N-th (from 1) of the siblings so named.</summary>
	public static GameObject Find(string path)
	{
		string[] parts = path.Split('/');
		string first = parts[0];
		int n = Nth(ref first), k = 0;
		foreach (GameObject go in All())
		{
			if (go.transform.parent != null || go.name != first || (n > 0 && ++k != n)) continue;
			Transform t = go.transform;
			for (int i = 1; i < parts.Length && t != null; i++) t = Child(t, parts[i]);
			if (t != null) return t.gameObject;
		}
		foreach (GameObject go in All())
			if (go.activeInHierarchy && (("/" + PathOf(go.transform)).EndsWith("/" + path) || (path.Contains('#') && ("/" + NamedPath(go.transform)).EndsWith("/" + path)))) return go;
		return null;
	}
	/// <summary>N of "name#N", the part left as the name; 0 where it has no "#N".</summary>
	static int Nth(ref string part)
	{
		int hash = part.LastIndexOf('#'), n;
		if (hash <= 0 || !int.TryParse(part.Substring(hash + 1), out n)) return 0;
		part = part.Substring(0, hash);
		return n;
	}
	static Transform Child(Transform parent, string part)
	{
		int n = Nth(ref part);
		if (n == 0) return parent.Find(part);
		for (int i = 0; i < parent.childCount; i++)
			if (parent.GetChild(i).name == part && --n == 0) return parent.GetChild(i);
		return null;
	}
	/// <summary>The name, with "#N" where siblings share it.</summary>
	static string Label(Transform t)
	{
		int n = 0, count = 0;
		IEnumerable<Transform> siblings = t.parent == null ? RootTransforms() : t.parent.Cast<Transform>();
		foreach (Transform s in siblings)
			if (s.name == t.name) { count++; if (s == t) n = count; }
		return count > 1 ? t.name + "#" + n : t.name;
	}
	static IEnumerable<Transform> RootTransforms()
	{
		foreach (GameObject go in All()) if (go.transform.parent == null) yield return go.transform;
	}
	static string NamedPath(Transform t) { return t.parent == null ? Label(t) : NamedPath(t.parent) + "/" + Label(t); }

	public void Frames(int n) { for (int i = 0; i < n && !Loop.quit; i++) Loop.Frame(); }

	PointerEventData Pointer(GameObject go)
	{
		PointerEventData e = new PointerEventData(EventSystem.current);
		e.position = go.transform.position;
		e.pressPosition = e.position;
		e.pointerPress = go;
		e.pointerEnter = go;
		return e;
	}

	GameObject Target(string path)
	{
		GameObject go = Find(path);
		if (go == null) output.WriteLine("no object " + path);
		else if (!go.activeInHierarchy) { output.WriteLine("not active " + path); go = null; }
		return go;
	}

	/// <summary>Runs one command; false once the game has quit. As the engine delivers a touch, an exception
	/// from the game's handler is logged and the game goes on with the next frame.</summary>
	public bool Execute(string line)
	{
		try { return Command(line); }
		catch (Exception e) { Debug.LogException(e); Frames(1); return !Loop.quit; }
	}
	bool Command(string line)
	{
		string[] w = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0) return !Loop.quit;
		string arg = w.Length > 1 ? w[1] : "";
		GameObject go;
		switch (w[0])
		{
			case "frames":
				Frames(int.Parse(arg));
				break;
			// Handlers run only on the named object, with no raycast. Unity's EventSystem picks
			// the target by raycast and passes a click up to the nearest parent that handles it.
			case "click":
				if ((go = Target(arg)) == null) break;
				PointerEventData e = Pointer(go);
				foreach (IPointerDownHandler h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(e);
				foreach (IPointerUpHandler h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(e);
				foreach (Button button in go.GetComponents<Button>()) if (button.enabled && button.interactable) button.onClick.Invoke();
				foreach (Toggle toggle in go.GetComponents<Toggle>())
					if (toggle.interactable && (toggle.group == null || toggle.group.allowSwitchOff || !toggle.isOn)) toggle.isOn = !toggle.isOn;
				foreach (IPointerClickHandler h in go.GetComponents<IPointerClickHandler>()) h.OnPointerClick(e);
				Frames(1);
				break;
			case "drag":
				// The whole drag runs in one call and drops onto the named object. In Unity,
				// OnDrag comes each frame while the pointer moves, and the drop target is found by
				// raycast.
				string[] p = arg.Split(' ');
				GameObject from = Target(p[0]), to = p.Length > 1 ? Target(p[1]) : null;
				if (from == null || to == null) break;
				PointerEventData d = Pointer(from);
				d.pointerDrag = from;
				foreach (IBeginDragHandler h in from.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(d);
				d.position = to.transform.position;
				d.pointerEnter = to;
				foreach (IDragHandler h in from.GetComponents<IDragHandler>()) h.OnDrag(d);
				foreach (IDropHandler h in to.GetComponents<IDropHandler>()) h.OnDrop(d);
				foreach (IEndDragHandler h in from.GetComponents<IEndDragHandler>()) h.OnEndDrag(d);
				Frames(1);
				break;
			case "type":
				string[] t = arg.Split(' ', 2);
				if ((go = Target(t[0])) == null) break;
				InputField field = go.GetComponents<InputField>()[0];
				field.text = t.Length > 1 ? t[1] : "";
				field.onEndEdit.Invoke(field.text);
				Frames(1);
				break;
			case "tap":
				string[] xy = arg.Split(' ');
				Vector3 at = new Vector3(float.Parse(xy[0]), float.Parse(xy[1]), 0f);
				Input.AddTouch(new Touch { position = at, phase = TouchPhase.Began, tapCount = 1 });
				Input.Mouse(at, true);
				Frames(1);
				Input.AddTouch(new Touch { position = at, phase = TouchPhase.Ended, tapCount = 1 });
				Input.Mouse(at, false);
				Frames(1);
				break;
			case "joystick":
				string[] j = arg.Split(' ');
				Component stick = (Component)Type.GetType("InputManager, Game").GetField("moveJoystick").GetValue(null);
				if (stick == null) { output.WriteLine("no joystick"); break; }
				stick.GetType().GetProperty("position").SetValue(stick, new Vector2(float.Parse(j[0]), float.Parse(j[1])));
				Frames(1);
				break;
			case "key":
				Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg));
				Frames(1);
				break;
			case "message":
				string[] m = arg.Split(' ', 3);
				if ((go = Target(m[0])) == null) break;
				go.SendMessage(m[1], m.Length > 2 ? m[2] : null);
				Frames(1);
				break;
			case "show":
				if ((go = Target(arg)) == null) break;
				foreach (Text text in go.GetComponentsInChildren<Text>())
					if (!string.IsNullOrEmpty(text.text)) output.WriteLine(PathOf(text.transform) + ": " + text.text);
				break;
			case "tree":
				if (arg == "")
				{
					foreach (GameObject root in All()) if (root.transform.parent == null) Tree(root.transform, 0);
				}
				else if ((go = Find(arg)) != null) Tree(go.transform, 0);
				else output.WriteLine("no object " + arg);
				break;
			case "pause":
				Loop.Pause(true);
				Frames(1);
				Loop.Pause(false);
				break;
			case "quit":
				Application.Quit();
				break;
			default:
				output.WriteLine("unknown command " + w[0]);
				break;
		}
		return !Loop.quit;
	}

	void Tree(Transform t, int depth)
	{
		List<string> names = new List<string>();
		foreach (Component c in t.GetComponents<Component>())
			if (!(c is Transform)) names.Add(c.GetType().Name + (c is Behaviour && !((Behaviour)c).enabled ? " off" : ""));
		string at = t.parent == null && t.position != Vector3.zero ? " at " + t.position : "";
		output.WriteLine(new string(' ', depth * 2) + Label(t) + (t.gameObject.activeSelf ? "" : " [inactive]") + (names.Count > 0 ? " (" + string.Join(", ", names) + ")" : "") + at);
		for (int i = 0; i < t.childCount; i++) Tree(t.GetChild(i), depth + 1);
	}

	public static void Main(string[] args)
	{
		string save = null;
		int seed = 0;
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "--save") save = args[i + 1];
			else if (args[i] == "--seed") seed = int.Parse(args[i + 1]);
		}
		Debug.writer = Console.Error;
		Session session = new Session(save, seed, Console.Out);
		session.Frames(1);
		string line;
		while ((line = Console.ReadLine()) != null)
			if (!session.Execute(line)) return;
		session.Execute("quit");
	}
}
