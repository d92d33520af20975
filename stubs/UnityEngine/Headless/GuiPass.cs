// Stand-in engine internals (headless engine): the OnGUI pass; records the immediate-mode labels, buttons and text fields drawn and
// answers a host click or typing.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Headless
{
	internal static class GuiPass
	{
		struct Shown { public string path, text; public bool button, enabled, field; }

		static List<Shown> sShown = new List<Shown>(), sDrawing;
		static string sOwner, sClick;
		static Dictionary<string, string> sTyped = new Dictionary<string, string>();
		static int sFields;

		internal static void Clear() { sShown.Clear(); sDrawing = null; sClick = null; sTyped.Clear(); }

		/// <summary>Calls OnGUI on every running behaviour (after LateUpdate, as Unity); a pending click is answered in a first
		/// (event) pass, then a repaint pass records what is shown.</summary>
		internal static void Run()
		{
			if (sClick != null || sTyped.Count > 0) Pass();
			sClick = null;
			sTyped.Clear();
			Pass();
		}
		static void Pass()
		{
			sDrawing = new List<Shown>();
			Loop.Broadcast("OnGUI", b => { sOwner = HeadlessEngine.PathOf(b.gameObject); sFields = 0; GUI.enabled = true; });
			sShown = sDrawing;
			sDrawing = null;
		}

		/// <summary>A control drawn now; a button answers true when the host clicked its path (owner path/text).</summary>
		internal static bool Draw(string text, bool button)
		{
			if (sDrawing == null) return false;
			var shown = new Shown { path = button ? sOwner + "/" + text : sOwner, text = text, button = button, enabled = GUI.enabled };
			sDrawing.Add(shown);
			if (!button || !shown.enabled || sClick != shown.path) return false;
			sClick = null;
			return true;
		}

		/// <summary>A text field drawn now (owner path/field1, field2, ...): answers the host's typing, else the text.</summary>
		internal static string Field(string text)
		{
			if (sDrawing == null) return text;
			string path = sOwner + "/field" + ++sFields, typed;
			if (sTyped.TryGetValue(path, out typed)) { text = typed; sTyped.Remove(path); }
			sDrawing.Add(new Shown { path = path, text = text ?? "", field = true, enabled = GUI.enabled });
			return text;
		}

		/// <summary>Queues typing into a text field drawn in the last pass: null if there is none, else whether it was enabled.</summary>
		internal static bool? Type(string path, string text)
		{
			int i = sShown.FindIndex(s => s.field && s.path == path);
			if (i < 0) return null;
			if (sShown[i].enabled) sTyped[path] = text;
			return sShown[i].enabled;
		}

		/// <summary>Queues a click on a button drawn in the last pass: null if there is none, else whether it was enabled.</summary>
		internal static bool? Click(string path)
		{
			int i = sShown.FindIndex(s => s.button && s.path == path);
			if (i < 0) return null;
			if (sShown[i].enabled) sClick = path;
			return sShown[i].enabled;
		}

		internal static void Append(StringBuilder sb)
		{
			foreach (Shown s in sShown)
				sb.Append(s.path).Append(": ").Append(s.field ? "[gui field \"" + s.text.Replace("\n", "\\n") + "\"]" : s.button ? (s.enabled ? "[gui button]" : "[gui button, not interactable]") : "\"" + s.text.Replace("\n", "\\n") + "\"").Append('\n');
		}
	}
}
