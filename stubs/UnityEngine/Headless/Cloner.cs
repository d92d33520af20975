// Stand-in engine internals (headless engine): Object.Instantiate, a deep copy of a hierarchy with references remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Headless
{
	internal static class Cloner
	{
		internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				Object copy = original.CloneAsset();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject clone = Build(source, map);
			foreach (KeyValuePair<object, object> pair in map)
				if (pair.Key is Component from) CopyFields(from, pair.Value, map);
			clone.name = source.name + "(Clone)";

			Transform t = clone.transform, s = source.transform;
			if (parent != null) t.SetParent(parent, false);
			if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
			else if (parent == null || worldSpace) { t.position = s.position; t.rotation = s.rotation; }
			Loop.MakeLive(clone);
			return original is GameObject ? clone : (Object)map[original];
		}

		static GameObject Build(GameObject source, Dictionary<object, object> map)
		{
			var go = new GameObject(source.name, false, source.transform is RectTransform)
			{
				mActiveSelf = source.mActiveSelf, tag = source.tag
			};
			map[source] = go;
			map[source.transform] = go.transform;
			foreach (Component c in source.mComponents)
			{
				if (c is Transform || c.mDestroyed) continue;
				var copy = (Component)Serialized.New(c.GetType());
				go.Attach(copy);
				map[c] = copy;
			}
			foreach (Transform child in source.transform.mChildren)
			{
				GameObject cc = Build(child.gameObject, map);
				cc.transform.mParent = go.transform;
				go.transform.mChildren.Add(cc.transform);
			}
			return go;
		}

		internal static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in Serialized.Fields(from.GetType()))
				f.SetValue(to, Clone(f.GetValue(from), map));
		}

		/// <summary>Objects inside the copied hierarchy map to their copies, others are kept; lists, arrays and plain classes are copied.</summary>
		static object Clone(object value, Dictionary<object, object> map)
		{
			if (value == null) return null;
			if (value is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
			Type t = value.GetType();
			if (value is Array array)
			{
				Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) copy.SetValue(Clone(array.GetValue(i), map), i);
				return copy;
			}
			if (Serialized.Element(t) != null)
			{
				var list = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value) list.Add(Clone(item, map));
				return list;
			}
			if (Serialized.IsPlainClass(t))
			{
				object copy = t.IsValueType ? value : Serialized.New(t);
				CopyFields(value, copy, map);
				return copy;
			}
			return value;
		}
	}
}
