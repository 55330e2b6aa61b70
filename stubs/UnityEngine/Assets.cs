// Unity engine stand-in (headless, written for this project): serialized assets. A shipped asset is a
// JSON file: an object's fields by name, "$type" naming the class where it is not the declared one
// (a ScriptableObject, or a subclass in a list), lists as arrays, vectors as {x, y, z}, enums by number.
// A GameObject (a view: the part of a prefab its screen's code counts on) is {"name", "active", "position",
// "components": [{"$type", fields...}], "children": [...]}; it stays a placeholder for all it leaves out.
// A component's field (or auto-property) naming a component of the view holds the path of that component's
// object from its own (".." for the parent), e.g. a Toggle's "group": "..".
// A scene bundle is {"scene": name, "objects": [GameObject...]}: what a scene holds that its code needs.
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.Json;

namespace UnityEngine
{
	public class ScriptableObject : Object { }

	internal static class SerializedAsset
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		public static Object Read(byte[] json, string name)
		{
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				Object o = (Object)Read(doc.RootElement, typeof(Object));
				o.name = name;
				return o;
			}
		}

		/// <summary>The scene a bundle holds, or null for an asset.</summary>
		public static string SceneName(byte[] json)
		{
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				JsonElement v;
				return doc.RootElement.TryGetProperty("scene", out v) ? v.GetString() : null;
			}
		}

		/// <summary>Makes a scene's objects, active in the scene.</summary>
		public static void LoadScene(byte[] json)
		{
			using (JsonDocument doc = JsonDocument.Parse(json))
				foreach (JsonElement e in doc.RootElement.GetProperty("objects").EnumerateArray())
					Object.Instantiate(ReadGameObject(e, null)).name = e.GetProperty("name").GetString();
		}

		static Type Find(string fullName)
		{
			foreach (Assembly a in AssemblyLoadContext.GetLoadContext(typeof(SerializedAsset).Assembly).Assemblies)
			{
				Type t = a.GetType(fullName);
				if (t != null) return t;
			}
			throw new UnityException("no class " + fullName);
		}

		static object Read(JsonElement e, Type type)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Null: return null;
				case JsonValueKind.String: return type.IsEnum ? Enum.Parse(type, e.GetString()) : e.GetString();
				case JsonValueKind.True:
				case JsonValueKind.False: return e.GetBoolean();
				case JsonValueKind.Number: return type.IsEnum ? Enum.ToObject(type, e.GetInt64()) : Convert.ChangeType(e.GetDouble(), type);
				case JsonValueKind.Array:
					Type item = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
					IList list = (IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(item));
					foreach (JsonElement i in e.EnumerateArray()) list.Add(Read(i, item));
					if (!type.IsArray) return list;
					Array array = Array.CreateInstance(item, list.Count);
					list.CopyTo(array, 0);
					return array;
			}
			JsonElement t;
			if (e.TryGetProperty("$type", out t)) type = Find(t.GetString());
			if (type == typeof(GameObject)) return ReadGameObject(e, null);
			return Fill(Activator.CreateInstance(type, true), e);
		}

		[ThreadStatic] static System.Collections.Generic.List<Action> s_Links;

		static GameObject ReadGameObject(JsonElement e, Transform parent)
		{
			JsonElement v;
			System.Collections.Generic.List<Action> outer = s_Links;
			if (parent == null) s_Links = new System.Collections.Generic.List<Action>();
			string name = e.TryGetProperty("name", out v) ? v.GetString() : "GameObject";
			GameObject go = parent == null ? GameObject.Placeholder(name) : new GameObject(name);
			if (parent != null) go.transform.SetParent(parent, false);
			if (e.TryGetProperty("active", out v)) go.SetActive(v.GetBoolean());
			if (e.TryGetProperty("position", out v)) go.transform.localPosition = (Vector3)Read(v, typeof(Vector3));
			if (e.TryGetProperty("components", out v))
				foreach (JsonElement c in v.EnumerateArray()) Fill(go.AddComponent(Find(c.GetProperty("$type").GetString())), c, go);
			if (e.TryGetProperty("children", out v))
				foreach (JsonElement c in v.EnumerateArray()) ReadGameObject(c, go.transform);
			if (parent == null)
			{
				foreach (Action link in s_Links) link();
				s_Links = outer;
			}
			return go;
		}

		static object Fill(object o, JsonElement e, GameObject owner = null)
		{
			Type type = o.GetType();
			foreach (JsonProperty p in e.EnumerateObject())
			{
				if (p.Name == "$type") continue;
				FieldInfo f = null;
				for (Type b = type; b != null && f == null; b = b.BaseType) f = b.GetField(p.Name, Fields) ?? b.GetField("<" + p.Name + ">k__BackingField", Fields);
				if (f == null) throw new UnityException(type.Name + " has no field " + p.Name);
				if (owner != null && p.Value.ValueKind == JsonValueKind.String && typeof(Component).IsAssignableFrom(f.FieldType))
				{
					// a component of the same view, by its object's path from the owner ("..": the parent)
					string path = p.Value.GetString();
					s_Links.Add(() => f.SetValue(o, Follow(owner.transform, path).GetComponent(f.FieldType)));
					continue;
				}
				f.SetValue(o, Read(p.Value, f.FieldType));
			}
			return o;
		}

		static Transform Follow(Transform t, string path)
		{
			foreach (string part in path.Split('/')) t = part == ".." ? t.parent : part == "" ? t : t.Find(part);
			return t;
		}
	}
}
