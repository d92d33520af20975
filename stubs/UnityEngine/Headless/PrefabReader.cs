// Stand-in engine internals (headless engine): reads prefab files (Resources/<path>.prefab.json) into asset hierarchies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Headless
{
	/// <summary>
	/// Format: {"name": "...", "active": true, "components": {"TypeName": {"field": value}},
	/// "children": [ ... ]}. A component entry may be an array of field objects for several components of one type.
	/// A GameObject/Component field holds a path inside the prefab ("" = root, "A/B"), or "res:Path" for another prefab;
	/// other asset fields hold a Resources path; UnityEvent fields hold "path:Component.Method(arg)" calls.
	/// </summary>
	internal static class PrefabReader
	{
		/// <summary>
		/// Turns a prefab JSON file into a GameObject hierarchy. Build first creates every object
		/// and component recursively and only records each component's JSON values in a pending
		/// list. Load applies those values after the whole tree exists, so a path inside the prefab
		/// can point to any object in it. Apply and Convert map JSON onto fields: object paths,
		/// res: prefabs, Resources assets, UnityEvent persistent calls, arrays, lists and nested
		/// plain classes. sTypes caches found types, but a name that was not found is searched for
		/// again on the next lookup.
		/// </summary>
		static readonly Dictionary<string, Type> sTypes = new Dictionary<string, Type>();
		static readonly JsonSerializer sJson = JsonSerializer.Create(new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });

		internal static GameObject Load(string file)
		{
			JObject json = JObject.Parse(File.ReadAllText(file));
			var pending = new List<KeyValuePair<object, JObject>>();
			GameObject root = Build(json, null, pending, file);
			foreach (GameObject go in Loop.Subtree(root))
				foreach (Component c in go.mComponents.ToArray())
					if (c is MonoBehaviour b) Messages.Send(b, "Reset");
			foreach (var pair in pending) Apply(pair.Key, pair.Value, root);
			return root;
		}

		static GameObject Build(JObject json, Transform parent, List<KeyValuePair<object, JObject>> pending, string file)
		{
			var components = new List<KeyValuePair<Type, JObject>>();
			if (json["components"] is JObject comps)
				foreach (JProperty p in comps.Properties())
				{
					Type type = FindType(p.Name);
					if (type == null || !typeof(Component).IsAssignableFrom(type)) { Debug.LogError("Prefab " + file + ": unknown component type '" + p.Name + "'"); continue; }
					foreach (JToken entry in p.Value is JArray list ? (IEnumerable<JToken>)list : new[] { p.Value })
						components.Add(new KeyValuePair<Type, JObject>(type, entry as JObject));
				}
			bool rect = parent is RectTransform || components.Any(c => c.Key == typeof(RectTransform) || IsUi(c.Key));
			var go = new GameObject((string)json["name"] ?? "GameObject", false, rect)
			{
				mActiveSelf = (bool?)json["active"] ?? true
			};
			if (parent != null) { go.transform.mParent = parent; parent.mChildren.Add(go.transform); }
			foreach (var c in components)
			{
				Component comp = typeof(Transform).IsAssignableFrom(c.Key) ? go.transform : (Component)Serialized.New(c.Key);
				if (!(comp is Transform)) go.Attach(comp);
				if (c.Value != null) pending.Add(new KeyValuePair<object, JObject>(comp, c.Value));
			}
			if (json["children"] is JArray children)
				foreach (JObject child in children.OfType<JObject>()) Build(child, go.transform, pending, file);
			return go;
		}
		static bool IsUi(Type t) { return t.Namespace == "UnityEngine.UI" || typeof(UIBehaviour).IsAssignableFrom(t) || t == typeof(Canvas) || t == typeof(CanvasGroup); }

		/// <summary>Sets serialized fields (or, failing that, public settable properties) from JSON values.</summary>
		internal static void Apply(object target, JObject values, GameObject root)
		{
			Type type = target.GetType();
			foreach (JProperty p in values.Properties())
			{
				FieldInfo f = Serialized.Field(type, p.Name);
				if (f != null) { f.SetValue(target, Convert(p.Value, f.FieldType, root, f.GetValue(target))); continue; }
				PropertyInfo prop = type.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public);
				if (prop != null && prop.CanWrite) { prop.SetValue(target, Convert(p.Value, prop.PropertyType, root, null)); continue; }
				if (prop != null && prop.GetValue(target) is UnityEventBase ev) { Convert(p.Value, prop.PropertyType, root, ev); continue; }
				Debug.LogError("Prefab: " + type.Name + " has no serialized field '" + p.Name + "'");
			}
		}

		static object Convert(JToken token, Type type, GameObject root, object current)
		{
			if (token.Type == JTokenType.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (typeof(UnityEventBase).IsAssignableFrom(type))
			{
				var ev = current as UnityEventBase ?? (UnityEventBase)Serialized.New(type);
				foreach (JToken call in token is JArray a ? (IEnumerable<JToken>)a : new[] { token })
				{
					PersistentCall pc = ParseCall((string)call, root);
					if (pc != null) ev.mPersistent.Add(pc);
				}
				return ev;
			}
			string text = token.Type == JTokenType.String ? (string)token : null;
			if (text != null && text.StartsWith("res:") && typeof(Object).IsAssignableFrom(type)) return Resources.Load(text.Substring(4), type);
			if (type == typeof(GameObject)) return Resolve(root, (string)token)?.gameObject;
			if (typeof(Component).IsAssignableFrom(type) || type.IsInterface)
			{
				Transform t = Resolve(root, (string)token);
				Component c = t == null ? null : t.gameObject.GetComponent(type);
				if (t != null && c == null) Debug.LogError("Prefab " + root.name + ": no " + type.Name + " on '" + (string)token + "'");
				return c;
			}
			if (typeof(Object).IsAssignableFrom(type)) return Resources.Load((string)token, type);
			Type element = Serialized.Element(type);
			if (element != null && token is JArray items)
			{
				var values = items.Select(i => Convert(i, element, root, null)).ToList();
				if (type.IsArray)
				{
					Array array = Array.CreateInstance(element, values.Count);
					for (int i = 0; i < values.Count; i++) array.SetValue(values[i], i);
					return array;
				}
				var list = (IList)Activator.CreateInstance(type);
				foreach (object v in values) list.Add(v);
				return list;
			}
			if (Serialized.IsPlainClass(type) && token is JObject obj)
			{
				object instance = current ?? Serialized.New(type);
				Apply(instance, obj, root);
				return instance;
			}
			return token.ToObject(type, sJson);
		}

		/// <summary>"" is the root, "A/B" a path of children below it.</summary>
		static Transform Resolve(GameObject root, string path)
		{
			if (path == null) return null;
			if (root == null) { Debug.LogError("No object path '" + path + "' outside a prefab"); return null; }
			Transform t = path.Length == 0 ? root.transform : root.transform.Find(path);
			if (t == null) Debug.LogError("Prefab " + root.name + ": no object at path '" + path + "'");
			return t;
		}

		/// <summary>"path:Component.Method" or "path:Component.Method(arg)"; "GameObject" names the object itself.</summary>
		static PersistentCall ParseCall(string text, GameObject root)
		{
			int colon = text.IndexOf(':');
			string rest = text.Substring(colon + 1), arg = null;
			int paren = rest.IndexOf('(');
			if (paren >= 0) { arg = rest.Substring(paren + 1, rest.LastIndexOf(')') - paren - 1); rest = rest.Substring(0, paren); }
			int dot = rest.LastIndexOf('.');
			Transform t = Resolve(root, colon < 0 ? "" : text.Substring(0, colon));
			if (t == null || dot < 0) { Debug.LogError("Prefab " + root.name + ": bad persistent call '" + text + "'"); return null; }
			string typeName = rest.Substring(0, dot);
			Object target = typeName == "GameObject" ? (Object)t.gameObject
				: t.gameObject.mComponents.FirstOrDefault(c => IsNamed(c.GetType(), typeName));
			if (target == null) { Debug.LogError("Prefab " + root.name + ": no component '" + typeName + "' for '" + text + "'"); return null; }
			return new PersistentCall { target = target, methodName = rest.Substring(dot + 1), argument = arg, hasArgument = arg != null };
		}
		static bool IsNamed(Type t, string name)
		{
			for (; t != null; t = t.BaseType) if (t.Name == name || t.FullName == name) return true;
			return false;
		}

		/// <summary>A type by full or simple name over all loaded assemblies.</summary>
		internal static Type FindType(string name)
		{
			if (sTypes.TryGetValue(name, out Type found) && found != null) return found;
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (asm.IsDynamic) continue;
				Type[] types;
				try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
				found = types.FirstOrDefault(x => x.FullName == name) ?? found ?? types.FirstOrDefault(x => x.Name == name && typeof(Object).IsAssignableFrom(x));
				if (found != null && found.FullName == name) break;
			}
			return sTypes[name] = found;
		}
	}
}
