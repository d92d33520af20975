// Stand-in for UnityEngine.Input (headless engine): keys the host presses and the mouse (left button) it moves; a held pointer is one touch.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> sHeld = new HashSet<KeyCode>(), sDown = new HashSet<KeyCode>();
		static readonly List<KeyCode> sPressed = new List<KeyCode>(), sRelease = new List<KeyCode>();
		static Vector3 sMouse, sNextMouse;
		static bool sButton, sNextButton, sWasButton, sTouch, sNextTouch;

		public static bool GetKey(KeyCode key) { return sHeld.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return sDown.Contains(key); }
		public static bool GetMouseButton(int button) { return button == 0 && sButton; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && sButton && !sWasButton; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && !sButton && sWasButton; }
		/// <summary>In screen pixels from the bottom left; z is 0.</summary>
		public static Vector3 mousePosition { get { return sMouse; } }
		public static int touchCount { get { return sButton || sTouch ? 1 : 0; } }

		/// <summary>Down in the next frame, up in the frame after.</summary>
		internal static void Press(KeyCode key) { sPressed.Add(key); }
		/// <summary>Where the mouse is and whether its left button is held, from the next frame on.</summary>
		internal static void Mouse(Vector2 position, bool held) { sNextMouse = position; sNextButton = held; }
		/// <summary>Whether a pointer is held on an object (not the mouse), from the next frame on.</summary>
		internal static void Touch(bool held) { sNextTouch = held; }

		internal static void BeginFrame()
		{
			foreach (KeyCode k in sRelease) sHeld.Remove(k);
			sRelease.Clear();
			foreach (KeyCode k in sPressed) if (sHeld.Add(k)) sDown.Add(k);
			sRelease.AddRange(sPressed);
			sPressed.Clear();
			sWasButton = sButton; sButton = sNextButton; sMouse = sNextMouse; sTouch = sNextTouch;
		}
		internal static void EndFrame() { sDown.Clear(); }
		internal static void Reset()
		{
			sHeld.Clear(); sDown.Clear(); sPressed.Clear(); sRelease.Clear();
			sMouse = sNextMouse = Vector3.zero; sButton = sNextButton = sWasButton = sTouch = sNextTouch = false;
		}
	}
}
