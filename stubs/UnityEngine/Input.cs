// Stand-in for UnityEngine.Input (headless engine): keys the host presses; no mouse and no touches.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> sHeld = new HashSet<KeyCode>(), sDown = new HashSet<KeyCode>(), sUp = new HashSet<KeyCode>();
		static readonly List<KeyValuePair<KeyCode, bool>> sPending = new List<KeyValuePair<KeyCode, bool>>();
		static readonly List<KeyCode> sPressed = new List<KeyCode>(), sRelease = new List<KeyCode>();

		public static bool GetKey(KeyCode key) { return sHeld.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return sDown.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return sUp.Contains(key); }
		public static bool anyKey { get { return sHeld.Count > 0; } }
		public static bool anyKeyDown { get { return sDown.Count > 0; } }
		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static int touchCount { get { return 0; } }

		/// <summary>Down in the next frame, up in the frame after.</summary>
		internal static void Press(KeyCode key) { sPending.Add(new KeyValuePair<KeyCode, bool>(key, true)); sPressed.Add(key); }
		internal static void Hold(KeyCode key, bool down) { sPending.Add(new KeyValuePair<KeyCode, bool>(key, down)); }

		internal static void BeginFrame()
		{
			foreach (KeyCode k in sRelease) if (sHeld.Remove(k)) sUp.Add(k);
			sRelease.Clear();
			foreach (var change in sPending)
			{
				if (change.Value) { if (sHeld.Add(change.Key)) sDown.Add(change.Key); }
				else if (sHeld.Remove(change.Key)) sUp.Add(change.Key);
			}
			sPending.Clear();
			sRelease.AddRange(sPressed);
			sPressed.Clear();
		}
		internal static void EndFrame() { sDown.Clear(); sUp.Clear(); }
		internal static void Reset() { sHeld.Clear(); sDown.Clear(); sUp.Clear(); sPending.Clear(); sPressed.Clear(); sRelease.Clear(); }
	}
}
