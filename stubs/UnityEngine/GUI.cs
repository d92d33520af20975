// Stand-in for Unity's immediate-mode GUI (headless engine): GUI, GUILayout, styles; labels, buttons and text fields are recorded for the host's screen, a button answers the host's click, a text field its typing.
using UnityEngine.Headless;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft = 0, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class GUIStyleState
	{
		public Color textColor { get; set; } = Color.black;
	}

	public class GUIStyle
	{
		public GUIStyle() { }
		/// <summary>
		/// Copies only the alignment, font size and normal text colour, unlike Unity, whose copy
		/// constructor copies the whole style.
		/// </summary>
		public GUIStyle(GUIStyle other)
		{
			alignment = other.alignment; fontSize = other.fontSize;
			normal = new GUIStyleState { textColor = other.normal.textColor };
		}
		public TextAnchor alignment { get; set; }
		public int fontSize { get; set; }
		public GUIStyleState normal { get; set; } = new GUIStyleState();
	}

	public sealed class GUISkin
	{
		public GUIStyle box { get; } = new GUIStyle();
		public GUIStyle button { get; } = new GUIStyle();
		public GUIStyle label { get; } = new GUIStyle();
		public GUIStyle textField { get; } = new GUIStyle();
	}

	public sealed class GUILayoutOption { }

	public static class GUI
	{
		public static GUISkin skin { get; set; } = new GUISkin();
		public static bool enabled { get; set; } = true;
		public static void Label(Rect position, string text, GUIStyle style) { GuiPass.Draw(text, false); }
		public static bool Button(Rect position, string text) { return GuiPass.Draw(text, true); }
	}

	public static class GUILayout
	{
		/// <summary>
		/// Layout groups have empty bodies in this stub, so no sizes or positions are computed,
		/// unlike Unity's GUILayout.
		/// </summary>
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) { GuiPass.Draw(text, false); }
		public static void Box(Texture image, params GUILayoutOption[] options) { }
		public static void Label(string text, params GUILayoutOption[] options) { GuiPass.Draw(text, false); }
		public static bool Button(string text, params GUILayoutOption[] options) { return GuiPass.Draw(text, true); }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return GuiPass.Draw(text, true); }
		public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) { return GuiPass.Field(text); }
		public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption(); }
		public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption(); }
	}
}
