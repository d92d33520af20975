// Stand-in for UnityEngine.SceneManagement (headless engine): scenes are builder actions the host registers by name.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.Headless;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	internal sealed class SceneData
	{
		public string name;
		public bool loaded = true;
		public SceneData(string name) { this.name = name; }
	}

	public struct Scene
	{
		internal readonly SceneData mData;
		internal Scene(SceneData data) { mData = data; }
		public string name { get { return mData?.name; } }
		public bool isLoaded { get { return mData != null && mData.loaded; } }
		public bool IsValid() { return mData != null; }
		public GameObject[] GetRootGameObjects()
		{
			SceneData d = mData;
			return Loop.Roots().Select(t => t.gameObject).Where(go => go.mScene == d).ToArray();
		}
		public static bool operator ==(Scene a, Scene b) { return a.mData == b.mData; }
		public static bool operator !=(Scene a, Scene b) { return a.mData != b.mData; }
		public override bool Equals(object other) { return other is Scene s && s.mData == mData; }
		public override int GetHashCode() { return mData == null ? 0 : mData.GetHashCode(); }
	}

	public static class SceneManager
	{
		sealed class Pending { public string name; public LoadSceneMode mode; public AsyncOperation op; }

		static readonly Dictionary<string, Action> sBuilders = new Dictionary<string, Action>();
		static readonly List<Pending> sPending = new List<Pending>();
		static readonly List<SceneData> sLoaded = new List<SceneData>();
		static SceneData sActive, sBuilding;
		internal static readonly SceneData sDontDestroy = new SceneData("DontDestroyOnLoad");

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		/// <summary>The scene new objects go into: the one being built, else the active one.</summary>
		internal static SceneData TargetScene { get { return sBuilding ?? sActive; } }

		public static Scene GetActiveScene() { return new Scene(sActive); }
		public static int sceneCount { get { return sLoaded.Count; } }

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
		internal static void Reset()
		{
			sBuilders.Clear(); sPending.Clear(); sLoaded.Clear(); sBuilding = null; sceneLoaded = null;
			sActive = new SceneData("Untitled");
			sLoaded.Add(sActive);
		}
		static SceneManager() { Reset(); }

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

		static void Activate(Pending p)
		{
			if (p.mode == LoadSceneMode.Single)
			{
				foreach (Transform root in Loop.Roots())
					if (root.gameObject.mScene != sDontDestroy) Loop.DestroyNow(root.gameObject);
				foreach (SceneData s in sLoaded) s.loaded = false;
				sLoaded.Clear();
			}
			var scene = new SceneData(p.name);
			sLoaded.Add(scene);
			if (p.mode == LoadSceneMode.Single) { sActive = scene; Time.sLevelLoadTime = Time.sTime; }
			sBuilding = scene;
			Loop.sDefer++;
			try { sBuilders[p.name](); }
			catch (Exception e) { Debug.LogException(e); }
			finally { Loop.sDefer--; sBuilding = null; }
			foreach (Transform root in Loop.Roots()) Loop.RefreshActive(root.gameObject);
			p.op?.Complete();
			sceneLoaded?.Invoke(new Scene(scene), p.mode);
		}
	}
}
