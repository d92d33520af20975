// Stand-in for UnityEngine.Object (headless engine): identity, destroyed-equals-null, Instantiate, Destroy, Find.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Headless;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized] string mName = "";
		[NonSerialized] internal bool mDestroyed;

		/// <summary>
		/// Still gives the stored name after the object is destroyed, where Unity throws on reading
		/// a destroyed object's name.
		/// </summary>
		public virtual string name { get { return mName; } set { mName = value ?? ""; } }

		static bool IsNull(Object o) { return o is null || o.mDestroyed; }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object other) { return other is Object o ? this == o : (other == null && IsNull(this)); }
		/// <summary>
		/// Hashes by reference, where Unity hashes by instance ID; this stub keeps no instance IDs
		/// and has no GetInstanceID.
		/// </summary>
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return IsNull(this) ? "null" : name + " (" + GetType().FullName + ")"; }

		/// <summary>Copy of a non-scene object (asset) for Instantiate.</summary>
		internal virtual Object CloneAsset() { return (Object)MemberwiseClone(); }

		#region Instantiate
		public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null, false, null, null); }
		public static Object Instantiate(Object original, Transform parent) { return Cloner.Instantiate(original, parent, false, null, null); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Cloner.Instantiate(original, parent, worldPositionStays, null, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Instantiate(original, null, true, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Cloner.Instantiate(original, parent, true, position, rotation); }
		#endregion

		#region Destroy
		/// <summary>Destroys at the end of the frame (or after <paramref name="t"/> seconds of game time).</summary>
		public static void Destroy(Object obj, float t = 0f) { if (!IsNull(obj)) Loop.QueueDestroy(obj, t); }
		public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) Loop.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object target) { Loop.DontDestroyOnLoad(target); }
		#endregion

		#region Find
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectsOfType(typeof(T)).FirstOrDefault(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
		public static Object[] FindObjectsOfType(Type type)
		{
			var result = new List<Object>();
			foreach (GameObject go in Loop.AllLiveObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) result.Add(go);
				foreach (Component c in go.mComponents) if (type.IsInstanceOfType(c)) result.Add(c);
			}
			return result.ToArray();
		}
		#endregion
	}
}
