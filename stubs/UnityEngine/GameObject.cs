// Stand-in for UnityEngine.GameObject (headless engine): components, active state, lookup by name/path.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Headless;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> mComponents = new List<Component>();
		[NonSerialized] internal bool mActiveSelf = true;
		/// <summary>Live objects are in a scene and get messages; assets (loaded prefabs) are not.</summary>
		[NonSerialized] internal bool mLive;
		/// <summary>Kept when a scene loads (DontDestroyOnLoad).</summary>
		[NonSerialized] internal bool mDontDestroy;
		[NonSerialized] internal bool mDying;
		[NonSerialized] Transform mTransform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		internal GameObject(string name, bool live, bool rect = false)
		{
			this.name = name;
			mLive = live;
			mTransform = rect ? new RectTransform() : new Transform();
			mTransform.mGameObject = this;
			mComponents.Add(mTransform);
			if (live) Loop.AddRoot(this);
		}

		public Transform transform { get { return mTransform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any string is accepted in this stub, unlike Unity, which throws when the tag is not
		/// defined in the project.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public bool activeSelf { get { return mActiveSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = mTransform; t != null; t = t.mParent)
					if (!t.mGameObject.mActiveSelf) return false;
				return true;
			}
		}
		public void SetActive(bool value)
		{
			if (mActiveSelf == value) return;
			mActiveSelf = value;
			Loop.RefreshActive(this);
		}

		/// <summary>Swaps the plain Transform for a RectTransform (used by the prefab loader).</summary>
		internal void UseRectTransform()
		{
			if (mTransform is RectTransform) return;
			Transform old = mTransform;
			var rt = new RectTransform { mGameObject = this, mParent = old.mParent };
			rt.CopyFrom(old);
			rt.mChildren.AddRange(old.mChildren);
			foreach (Transform child in rt.mChildren) child.mParent = rt;
			List<Transform> siblings = old.mParent != null ? old.mParent.mChildren : Loop.RootList(this);
			int index = siblings.IndexOf(old);
			if (index >= 0) siblings[index] = rt;
			mComponents[0] = rt;
			mTransform = rt;
		}

		#region Components
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(RectTransform)) { UseRectTransform(); return mTransform; }
			if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType) || typeof(Transform).IsAssignableFrom(componentType))
			{
				Debug.LogError("AddComponent: cannot add a component of type " + componentType);
				return null;
			}
			// DisallowMultipleComponent is never checked in this stub, so a second component of
			// such a type is still added, unlike Unity, which refuses it.
			foreach (RequireComponent a in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(a.m_Type0) == null) AddComponent(a.m_Type0);
			var c = (Component)Activator.CreateInstance(componentType, true);
			Attach(c);
			if (mLive && c is MonoBehaviour b) Loop.RefreshBehaviour(b);
			return c;
		}
		internal void Attach(Component c)
		{
			c.mGameObject = this;
			mComponents.Add(c);
			if (mLive && c is MonoBehaviour b) Loop.Register(b);
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in mComponents) if (type.IsInstanceOfType(c) && !c.mDestroyed) return c;
			return null;
		}
		public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }
		public Component[] GetComponents(Type type) { return mComponents.Where(c => type.IsInstanceOfType(c) && !c.mDestroyed).ToArray(); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		public Component GetComponentInChildren(Type type, bool includeInactive) { return Collect(type, includeInactive, true).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return Collect(typeof(T), includeInactive, false).Cast<T>().ToArray(); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return Collect(type, includeInactive, false).ToArray(); }

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
		public Component GetComponentInParent(Type type) { return Parents(type).FirstOrDefault(); }

		IEnumerable<Component> Collect(Type type, bool includeInactive, bool firstOnly)
		{
			if (!includeInactive && !activeInHierarchy) yield break;
			foreach (Component c in mComponents.ToArray())
				if (type.IsInstanceOfType(c) && !c.mDestroyed) { yield return c; if (firstOnly) yield break; }
			foreach (Transform child in mTransform.mChildren.ToArray())
				foreach (Component c in child.mGameObject.Collect(type, includeInactive, firstOnly))
				{
					yield return c;
					if (firstOnly) yield break;
				}
		}
		IEnumerable<Component> Parents(Type type)
		{
			for (Transform t = mTransform; t != null; t = t.mParent)
			{
				if (!t.mGameObject.activeInHierarchy) continue;
				foreach (Component c in t.mGameObject.mComponents.ToArray())
					if (type.IsInstanceOfType(c) && !c.mDestroyed) yield return c;
			}
		}
		#endregion

		#region Find
		/// <summary>Finds an active object by name, or by path ("A/B/C", "/Root/Child") as Unity does.</summary>
		public static GameObject Find(string name)
		{
			if (name == null) return null;
			if (name.Contains("/"))
			{
				bool rootOnly = name.StartsWith("/");
				string[] parts = name.TrimStart('/').Split('/');
				foreach (GameObject go in Loop.AllLiveObjects())
				{
					if (go.name != parts[0] || (rootOnly && go.transform.mParent != null) || !go.activeInHierarchy) continue;
					Transform t = go.transform;
					for (int i = 1; i < parts.Length && t != null; i++)
						t = t.mChildren.FirstOrDefault(c => c.mGameObject.name == parts[i] && c.mGameObject.mActiveSelf);
					if (t != null) return t.mGameObject;
				}
				return null;
			}
			return Loop.AllLiveObjects().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
		}
		#endregion
	}
}
