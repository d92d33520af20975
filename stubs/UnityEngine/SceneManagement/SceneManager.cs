// Stand-in for UnityEngine.SceneManagement (headless engine): scenes are builder actions the host registers by name.
using System;
using System.Collections.Generic;
using UnityEngine.Headless;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public static class SceneManager
	{
		sealed class Pending { public string name; public LoadSceneMode mode; public AsyncOperation op; }

		static readonly Dictionary<string, Action> sBuilders = new Dictionary<string, Action>();
		static readonly List<Pending> sPending = new List<Pending>();

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			if (Known(sceneName)) sPending.Add(new Pending { name = sceneName, mode = mode });
		}
		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			if (!Known(sceneName)) return null;
			var p = new Pending { name = sceneName, mode = mode, op = new AsyncOperation() };
			sPending.Add(p);
			return p.op;
		}
		static bool Known(string sceneName)
		{
			if (sceneName != null && sBuilders.ContainsKey(sceneName)) return true;
			Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
			return false;
		}

		internal static void Register(string name, Action build) { sBuilders[name] = build; }
		internal static void Reset() { sBuilders.Clear(); sPending.Clear(); }

		/// <summary>Start of a frame: loads requested scenes in order; an async load holds at 0.9 until its activation is allowed.</summary>
		internal static void ProcessPending()
		{
			foreach (Pending p in sPending.ToArray())
			{
				if (p.op != null)
				{
					if (p.op.mProgress < 0.9f) p.op.mProgress = 0.9f;
					if (!p.op.allowSceneActivation) return;
				}
				sPending.Remove(p);
				Activate(p);
			}
		}

		/// <summary>A single load first destroys every root not kept by DontDestroyOnLoad; the builder's objects wake after it returns.</summary>
		static void Activate(Pending p)
		{
			if (p.mode == LoadSceneMode.Single)
			{
				foreach (Transform root in Loop.Roots())
					if (!root.gameObject.mDontDestroy) Loop.DestroyNow(root.gameObject);
				Time.sLevelLoadTime = Time.sTime;
			}
			Loop.sDefer++;
			try { sBuilders[p.name](); }
			catch (Exception e) { Debug.LogException(e); }
			finally { Loop.sDefer--; }
			foreach (Transform root in Loop.Roots()) Loop.RefreshActive(root.gameObject);
			p.op?.Complete();
		}
	}
}
