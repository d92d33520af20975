// Stand-in for UnityEngine.Input (headless engine): keys the host presses; no mouse and no touches.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> sHeld = new HashSet<KeyCode>(), sDown = new HashSet<KeyCode>();
		static readonly List<KeyCode> sPressed = new List<KeyCode>(), sRelease = new List<KeyCode>();

		public static bool GetKey(KeyCode key) { return sHeld.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return sDown.Contains(key); }
		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static int touchCount { get { return 0; } }

		/// <summary>Down in the next frame, up in the frame after.</summary>
		internal static void Press(KeyCode key) { sPressed.Add(key); }

		internal static void BeginFrame()
		{
			foreach (KeyCode k in sRelease) sHeld.Remove(k);
			sRelease.Clear();
			foreach (KeyCode k in sPressed) if (sHeld.Add(k)) sDown.Add(k);
			sRelease.AddRange(sPressed);
			sPressed.Clear();
		}
		internal static void EndFrame() { sDown.Clear(); }
		internal static void Reset() { sHeld.Clear(); sDown.Clear(); sPressed.Clear(); sRelease.Clear(); }
	}
}
