// Stand-in engine internals (headless engine): object registry, activation/lifecycle messages, destroy queue.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Headless
{
	/// <summary>
	/// Keeps the engine's object registry in plain lists: root transforms, registered behaviours,
	/// behaviours waiting for Start, and destroy queues, both immediate and timed. RefreshActive
	/// and RefreshBehaviour send Awake, OnEnable and OnDisable from each behaviour's mAwoken and
	/// mOn flags when its active state changes, and hold them back while sDefer is above zero
	/// during a scene build. RunStarts and FlushDestroys empty their queues in batches of at most
	/// 100 rounds each, so a Start or OnDestroy that queues more work is handled in the same call,
	/// up to that limit. DestroyNow disables, retires and flags a whole subtree before it unlinks
	/// the root.
	/// </summary>
	internal static class Loop
	{
		static readonly List<Transform> sRoots = new List<Transform>();
		static readonly List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> sStartQueue = new List<MonoBehaviour>();
		static readonly List<Object> sDestroyQueue = new List<Object>();
		static readonly List<KeyValuePair<Object, float>> sTimedDestroys = new List<KeyValuePair<Object, float>>();
		/// <summary>While above zero (a scene is being built) Awake/OnEnable wait until the build ends.</summary>
		internal static int sDefer;

		internal static void Clear()
		{
			foreach (Transform root in sRoots.ToArray()) DestroyNow(root.gameObject);
			sRoots.Clear(); sBehaviours.Clear(); sStartQueue.Clear(); sDestroyQueue.Clear(); sTimedDestroys.Clear();
			sDefer = 0;
		}

		#region Registry
		internal static void AddRoot(GameObject go)
		{
			if (!sRoots.Contains(go.transform)) sRoots.Add(go.transform);
		}
		internal static List<Transform> RootList(GameObject go) { return go.mLive ? sRoots : new List<Transform>(); }
		internal static IEnumerable<Transform> Roots() { return sRoots.ToArray(); }

		/// <summary>Every live object, in hierarchy order (roots in order, each followed by its children).</summary>
		internal static IEnumerable<GameObject> AllLiveObjects()
		{
			var result = new List<GameObject>();
			foreach (Transform r in sRoots.ToArray()) Collect(r, result);
			return result;
		}
		static void Collect(Transform t, List<GameObject> into)
		{
			if (t.gameObject.mDestroyed) return;
			into.Add(t.gameObject);
			foreach (Transform c in t.mChildren) Collect(c, into);
		}
		internal static IEnumerable<GameObject> Subtree(GameObject go)
		{
			var list = new List<GameObject>();
			Collect(go.transform, list);
			return list;
		}
		internal static void Register(MonoBehaviour b)
		{
			if (b.mRegistered) return;
			b.mRegistered = true;
			sBehaviours.Add(b);
		}

		/// <summary>Makes a freshly built (cloned) hierarchy part of the scene and wakes it.</summary>
		internal static void MakeLive(GameObject root)
		{
			foreach (GameObject go in Subtree(root))
			{
				go.mLive = true;
				foreach (Component c in go.mComponents) if (c is MonoBehaviour b) Register(b);
			}
			if (root.transform.mParent == null) AddRoot(root);
			RefreshActive(root);
		}
		#endregion

		#region Activation
		/// <summary>Sends Awake/OnEnable/OnDisable to the behaviours of a subtree whose active state changed.</summary>
		internal static void RefreshActive(GameObject go)
		{
			if (sDefer > 0 || !go.mLive || go.mDestroyed) return;
			foreach (Component c in go.mComponents.ToArray())
				if (c is MonoBehaviour b) RefreshBehaviour(b);
			foreach (Transform child in go.transform.mChildren.ToArray()) RefreshActive(child.gameObject);
		}
		internal static void RefreshBehaviour(MonoBehaviour b)
		{
			if (sDefer > 0 || b.mDestroyed || b.gameObject == null || !b.gameObject.mLive) return;
			if (!b.mAwoken && b.gameObject.activeInHierarchy)
			{
				b.mAwoken = true;
				Messages.Send(b, "Awake");
			}
			bool active = !b.mDestroyed && b.gameObject.activeInHierarchy;
			bool on = active && b.enabled;
			if (on && !b.mOn)
			{
				b.mOn = true;
				Messages.Send(b, "OnEnable");
				if (!b.mStarted && !b.mStartQueued) { b.mStartQueued = true; sStartQueue.Add(b); }
			}
			else if (!on && b.mOn)
			{
				b.mOn = false;
				Messages.Send(b, "OnDisable");
			}
			if (!active) b.StopAllCoroutines();
		}
		#endregion

		#region Frame phases
		internal static void RunStarts()
		{
			for (int guard = 0; sStartQueue.Count > 0 && guard < 100; guard++)
			{
				MonoBehaviour[] batch = sStartQueue.ToArray();
				sStartQueue.Clear();
				foreach (MonoBehaviour b in batch)
				{
					b.mStartQueued = false;
					if (b.mDestroyed || !b.mOn || b.mStarted) continue;
					b.mStarted = true;
					Messages.Send(b, "Start");
				}
			}
		}
		internal static void Broadcast(string message, Action<MonoBehaviour> before = null)
		{
			foreach (MonoBehaviour b in sBehaviours.ToArray())
				if (b.mOn && b.mStarted && !b.mDestroyed && (before == null || Messages.Find(b.GetType(), message, 0) != null))
				{
					before?.Invoke(b);
					Messages.Send(b, message);
				}
		}
		internal static void BroadcastAll(string message, object arg)
		{
			foreach (MonoBehaviour b in sBehaviours.ToArray())
				if (b.mAwoken && !b.mDestroyed)
				{
					if (arg == null) Messages.Send(b, message); else Messages.Send(b, message, arg);
				}
		}
		#endregion

		#region Destroy
		internal static void QueueDestroy(Object obj, float delay)
		{
			if (delay > 0f) sTimedDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
			else if (!sDestroyQueue.Contains(obj)) sDestroyQueue.Add(obj);
		}
		internal static void FlushDestroys()
		{
			foreach (var pair in sTimedDestroys.ToArray())
				if (pair.Value <= Time.time) { sTimedDestroys.Remove(pair); QueueDestroy(pair.Key, 0f); }
			for (int guard = 0; sDestroyQueue.Count > 0 && guard < 100; guard++)
			{
				Object[] batch = sDestroyQueue.ToArray();
				sDestroyQueue.Clear();
				foreach (Object o in batch) DestroyNow(o);
			}
		}
		internal static void DestroyNow(Object obj)
		{
			if (obj is null || obj.mDestroyed) return;
			if (obj is GameObject go)
			{
				if (go.mDying) return;
				GameObject[] all = Subtree(go).ToArray();
				foreach (GameObject g in all) g.mDying = true;
				foreach (GameObject g in all)
					foreach (Component c in g.mComponents.ToArray())
						if (c is MonoBehaviour b && b.mOn) { b.mOn = false; Messages.Send(b, "OnDisable"); }
				foreach (GameObject g in all)
					foreach (Component c in g.mComponents.ToArray())
						if (c is MonoBehaviour b) Retire(b);
				foreach (GameObject g in all)
				{
					foreach (Component c in g.mComponents) c.mDestroyed = true;
					g.mDestroyed = true;
				}
				Transform t = go.transform;
				(t.mParent != null ? t.mParent.mChildren : sRoots).Remove(t);
				t.mParent = null;
			}
			else if (obj is Transform)
			{
				Debug.LogError("Destroying the Transform component of '" + obj.name + "' is not allowed; destroy the GameObject instead.");
			}
			else if (obj is Component comp)
			{
				if (comp is MonoBehaviour b)
				{
					if (b.mOn) { b.mOn = false; Messages.Send(b, "OnDisable"); }
					Retire(b);
				}
				comp.gameObject?.mComponents.Remove(comp);
				comp.mDestroyed = true;
			}
			else obj.mDestroyed = true;
		}
		static void Retire(MonoBehaviour b)
		{
			if (b.mAwoken && b.mRegistered) Messages.Send(b, "OnDestroy");
			b.mRegistered = false;
			b.StopAllCoroutines();
			Routines.CancelInvoke(b, null);
			sBehaviours.Remove(b);
			sStartQueue.Remove(b);
		}

		internal static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null) return;
			if (go.transform.mParent != null)
			{
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
				return;
			}
			go.mDontDestroy = true;
		}
		#endregion
	}
}
