// The headless engine's host API (no Unity counterpart): runs frames, presses keys, reads and drives the UI by object path.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine.Headless
{
	public static class HeadlessEngine
	{
		internal static readonly List<string> sOpenedUrls = new List<string>();

		/// <summary>Errors, assertions and exceptions logged since Reset.</summary>
		public static int ErrorCount { get { return Debug.sErrors; } }
		/// <summary>Every line Debug writes (after it is written).</summary>
		public static event Action<string> Logged;
		internal static void RaiseLogged(string line) { Logged?.Invoke(line); }
		/// <summary>URLs given to Application.OpenURL since Reset.</summary>
		public static IReadOnlyList<string> OpenedUrls { get { return sOpenedUrls; } }
		/// <summary>What Application.internetReachability answers.</summary>
		public static NetworkReachability Reachability { get { return Application.sReachability; } set { Application.sReachability = value; } }

		#region Setup
		/// <summary>Destroys every object and clears scenes, coroutines, time, input, the error count, Logged listeners and the PlayerPrefs cache.</summary>
		public static void Reset()
		{
			Loop.Clear();
			Routines.Clear();
			GuiPass.Clear();
			SceneManager.Reset();
			Resources.Clear();
			Time.Reset();
			Input.Reset();
			UnityEngine.Screen.Reset();
			PlayerPrefs.Forget();
			Random.InitState(0);
			sOpenedUrls.Clear();
			Application.sReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			Debug.sErrors = 0;
			Logged = null;
		}
		/// <summary>Application paths; streaming assets default to &lt;program folder&gt;/StreamingAssets.</summary>
		public static void SetPaths(string persistentDataPath, string streamingAssetsPath = null)
		{
			Application.SetPaths(persistentDataPath, streamingAssetsPath);
			Resources.Clear();
			PlayerPrefs.Forget();
		}
		/// <summary>A scene: SceneManager.LoadScene(name) runs the builder at the start of the next frame; objects it makes wake after it returns.</summary>
		public static void RegisterScene(string name, Action build) { SceneManager.Register(name, build); }
		#endregion

		#region Frames
		/// <summary>One frame: scene loads, Start, FixedUpdate steps, Update, coroutines and Invokes, LateUpdate, end of frame, destroys.</summary>
		public static void Frame(float deltaTime = 1f / 60f)
		{
			Time.Advance(deltaTime);
			Input.BeginFrame();
			SceneManager.ProcessPending();
			Loop.RunStarts();
			if (Time.sTime - Time.sFixedTime > 0.3333333f) Time.sFixedTime = Time.sTime - 0.3333333f;
			while (Time.sFixedTime + Time.fixedDeltaTime <= Time.sTime)
			{
				Time.sFixedTime += Time.fixedDeltaTime;
				Time.sInFixed = true;
				try { Loop.Broadcast("FixedUpdate"); Routines.FixedPass(); }
				finally { Time.sInFixed = false; }
			}
			Loop.RunStarts();
			Loop.Broadcast("Update");
			Routines.UpdatePass();
			Loop.Broadcast("LateUpdate");
			Loop.FlushDestroys(); // as Unity: objects destroyed in the update loop are gone before rendering
			GuiPass.Run();
			Routines.EndOfFramePass();
			Loop.FlushDestroys();
			Input.EndFrame();
		}
		public static void Frames(int n, float deltaTime = 1f / 60f) { for (int i = 0; i < n; i++) Frame(deltaTime); }
		/// <summary>Runs frames until the given seconds of unscaled time have passed.</summary>
		public static void Wait(float seconds, float deltaTime = 1f / 60f)
		{
			float end = Time.sUnscaledTime + seconds - deltaTime * 0.001f;
			while (Time.sUnscaledTime < end) Frame(deltaTime);
		}
		/// <summary>Sends OnApplicationQuit to every behaviour.</summary>
		public static void Quit() { Loop.BroadcastAll("OnApplicationQuit", null); }
		/// <summary>Sends OnApplicationFocus(focused) to every behaviour.</summary>
		public static void Focus(bool focused) { Loop.BroadcastAll("OnApplicationFocus", focused); }
		#endregion

		#region Input
		/// <summary>The key is down in the next frame and up in the frame after.</summary>
		public static void PressKey(KeyCode key) { Input.Press(key); }

		/// <summary>Runs the frames of a mouse drag: the left button goes down over the first object (where Camera.main shows its
		/// position), moves over `steps` held frames onto the second and is let go there.</summary>
		public static bool Drag(string fromPath, string toPath, int steps = 5)
		{
			GameObject from = Find(fromPath), to = Find(toPath);
			if (from == null || to == null) return Fail("drag", from == null ? fromPath : toPath, "no such object");
			Camera camera = Camera.main;
			if (camera == null) return Fail("drag", fromPath, "no main camera");
			Vector2 a = camera.WorldToScreenPoint(from.transform.position), b = camera.WorldToScreenPoint(to.transform.position);
			for (int i = 0; i <= steps; i++) { Input.Mouse(Vector2.Lerp(a, b, (float)i / steps), true); Frame(); }
			Input.Mouse(b, false);
			Frame();
			return true;
		}
		#endregion

		#region UI by path
		/// <summary>The path of an object: its names from the root, joined by '/'; the n-th (n > 1) of same-named siblings is "name#n".</summary>
		public static string PathOf(GameObject go)
		{
			var names = new List<string>();
			for (Transform t = go.transform; t != null; t = t.parent)
			{
				int n = t.parent == null ? 1 : t.parent.mChildren.TakeWhile(c => c != t).Count(c => c.name == t.name) + 1;
				names.Insert(0, n > 1 ? t.name + "#" + n : t.name);
			}
			return string.Join("/", names);
		}

		/// <summary>An object by its full path from a root, inactive ones included.</summary>
		public static GameObject Find(string path)
		{
			if (string.IsNullOrEmpty(path)) return null;
			string[] parts = path.Split(new[] { '/' }, 2);
			foreach (Transform root in Loop.Roots())
			{
				if (root.name != parts[0] || root.gameObject.mDestroyed) continue;
				Transform t = root;
				foreach (string part in parts.Length == 1 ? new string[0] : parts[1].Split('/'))
				{
					int hash = part.LastIndexOf('#'), n;
					if (hash <= 0 || !int.TryParse(part.Substring(hash + 1), out n)) { n = 1; hash = part.Length; }
					t = t?.mChildren.Where(c => c.name == part.Substring(0, hash)).Skip(n - 1).FirstOrDefault();
				}
				if (t != null) return t.gameObject;
			}
			return null;
		}

		/// <summary>One line per active object that shows something: Text, InputField, Toggle, Slider, Button; then the OnGUI
		/// labels (at their behaviour's object) and buttons (at object path/button text) of the last frame.</summary>
		public static string Screen()
		{
			var sb = new StringBuilder();
			foreach (GameObject go in Loop.AllLiveObjects())
			{
				if (!go.activeInHierarchy || Hidden(go)) continue;
				foreach (Component c in go.mComponents)
				{
					string shown = Show(c);
					if (shown != null) sb.Append(PathOf(go)).Append(": ").Append(shown).Append('\n');
				}
			}
			GuiPass.Append(sb);
			return sb.ToString();
		}
		/// <summary>Not drawn: under a disabled Canvas or a CanvasGroup whose alpha (times its parents') is zero.</summary>
		static bool Hidden(GameObject go)
		{
			float alpha = 1f;
			bool ignoreParents = false;
			for (Transform t = go.transform; t != null; t = t.parent)
			{
				foreach (Component c in t.gameObject.mComponents)
				{
					if (c is Canvas canvas && !canvas.enabled) return true;
					if (c is CanvasGroup g && g.enabled && !ignoreParents) { alpha *= g.alpha; ignoreParents = g.ignoreParentGroups; }
				}
			}
			return alpha <= 0f;
		}
		static string Show(Component c)
		{
			if (c is Behaviour b && !b.enabled) return null;
			switch (c)
			{
				case Text t: return t.text.Length == 0 ? null : "\"" + t.text.Replace("\n", "\\n") + "\"";
				case InputField f: return "[input \"" + f.text + "\"]";
				case Toggle t: return "[toggle " + (t.isOn ? "on" : "off") + (t.IsInteractable() ? "" : ", not interactable") + "]";
				case Slider s: return "[slider " + s.value.ToString(CultureInfo.InvariantCulture) + "]";
				case Button btn: return btn.IsInteractable() ? "[button]" : "[button, not interactable]";
				case Dropdown d: return "[dropdown " + (d.value < d.options.Count ? "\"" + d.options[d.value].text + "\"" : "-") + "]";
				default: return null;
			}
		}

		/// <summary>Clicks the object: the nearest pointer-click handler at or above it gets the click (Button, Toggle, game handlers);
		/// a path that is no object but an OnGUI button of the last frame is clicked in the next frame's OnGUI.</summary>
		public static bool Click(string path)
		{
			bool? gui = Find(path) == null ? GuiPass.Click(path) : null;
			if (gui != null) return gui.Value || Fail("click", path, "not interactable");
			GameObject go = Target(path, "click");
			if (go == null) return false;
			GameObject handler = Handler<IPointerClickHandler>(go);
			if (handler == null) return Fail("click", path, "nothing to click");
			Selectable s = handler.GetComponent<Selectable>();
			if (s != null && s.enabled && !s.IsInteractable()) return Fail("click", path, "not interactable");
			Send<IPointerClickHandler>(handler, (h, e) => h.OnPointerClick(e));
			return true;
		}

		/// <summary>Pointer down, up and click, each to the nearest handler at or above the object.</summary>
		public static bool Tap(string path) { return Press(path, 0f, "tap"); }
		/// <summary>As Tap, with the seconds of frames run between down and up, while the pointer is held (a touch, as
		/// Input.touchCount counts it); the touch ends from the next frame on.</summary>
		public static bool Hold(string path, float seconds) { return Press(path, seconds, "hold"); }
		static bool Press(string path, float seconds, string action)
		{
			GameObject go = Target(path, action);
			if (go == null) return false;
			GameObject down = Handler<IPointerDownHandler>(go), up = Handler<IPointerUpHandler>(go), click = Handler<IPointerClickHandler>(go);
			if (down == null && up == null && click == null) return Fail(action, path, "no pointer handler");
			if (down != null) Send<IPointerDownHandler>(down, (h, e) => h.OnPointerDown(e));
			Input.Touch(true);
			Wait(seconds);
			Input.Touch(false);
			if (up != null) Send<IPointerUpHandler>(up, (h, e) => h.OnPointerUp(e));
			if (click != null) Send<IPointerClickHandler>(click, (h, e) => h.OnPointerClick(e));
			return true;
		}

		/// <summary>Sets an InputField's text; a path that is no object but an OnGUI text field of the last frame gets the text
		/// in the next frame's OnGUI.</summary>
		public static bool Type(string path, string text)
		{
			bool? gui = Find(path) == null ? GuiPass.Type(path, text) : null;
			if (gui != null) return gui.Value || Fail("type", path, "not interactable");
			GameObject go = Target(path, "type");
			if (go == null) return false;
			InputField field = go.GetComponent<InputField>();
			if (field == null || !field.enabled) return Fail("type", path, "no InputField");
			if (!field.IsInteractable()) return Fail("type", path, "not interactable");
			field.text = text;
			return true;
		}

		static GameObject Target(string path, string action)
		{
			GameObject go = Find(path);
			if (go == null) { Fail(action, path, "no such object"); return null; }
			if (!go.activeInHierarchy) { Fail(action, path, "inactive"); return null; }
			for (Transform t = go.transform; t != null; t = t.parent)
				foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
				{
					if (g.enabled && !g.blocksRaycasts) { Fail(action, path, "a CanvasGroup above it has blocksRaycasts off"); return null; }
					if (g.enabled && g.ignoreParentGroups) return go;
				}
			return go;
		}
		static GameObject Handler<T>(GameObject go)
		{
			for (Transform t = go.transform; t != null; t = t.parent)
				if (t.gameObject.mComponents.Any(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled))) return t.gameObject;
			return null;
		}
		static void Send<T>(GameObject go, Action<T, PointerEventData> call)
		{
			var data = new PointerEventData();
			foreach (Component c in go.mComponents.ToArray())
			{
				if (!(c is T h) || (c is Behaviour b && !b.isActiveAndEnabled)) continue;
				try { call(h, data); }
				catch (Exception e) { Debug.LogException(e, c); }
			}
		}
		static bool Fail(string action, string path, string why)
		{
			Console.Error.WriteLine("[HeadlessEngine] " + action + " " + path + ": " + why);
			return false;
		}
		#endregion
	}
}
