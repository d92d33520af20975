// Stand-in for UnityEngine.ColorUtility (headless engine): HTML colour strings.
using System.Globalization;

namespace UnityEngine
{
	public static class ColorUtility
	{
		static readonly string[] sNames = { "red", "cyan", "blue", "darkblue", "lightblue", "purple", "yellow", "lime", "fuchsia", "white", "silver", "grey", "black", "orange", "brown", "maroon", "green", "olive", "navy", "teal", "aqua", "magenta" };
		static readonly uint[] sValues = { 0xff0000, 0x00ffff, 0x0000ff, 0x0000a0, 0xadd8e6, 0x800080, 0xffff00, 0x00ff00, 0xff00ff, 0xffffff, 0xc0c0c0, 0x808080, 0x000000, 0xffa500, 0xa52a2a, 0x800000, 0x008000, 0x808000, 0x000080, 0x008080, 0x00ffff, 0xff00ff };

		/// <summary>Parses #RGB, #RGBA, #RRGGBB, #RRGGBBAA or a colour name.</summary>
		public static bool TryParseHtmlString(string htmlString, out Color color)
		{
			color = new Color(1f, 1f, 1f, 1f);
			if (string.IsNullOrEmpty(htmlString)) return false;
			if (htmlString[0] != '#')
			{
				int i = System.Array.IndexOf(sNames, htmlString.ToLowerInvariant());
				if (i < 0) return false;
				return TryParseHtmlString("#" + sValues[i].ToString("x6"), out color);
			}
			string hex = htmlString.Substring(1);
			if (hex.Length == 3 || hex.Length == 4)
			{
				var sb = new System.Text.StringBuilder();
				foreach (char c in hex) sb.Append(c).Append(c);
				hex = sb.ToString();
			}
			if (hex.Length == 6) hex += "ff";
			if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v)) return false;
			color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
			return true;
		}
		public static string ToHtmlStringRGB(Color color)
		{
			Color32 c = color;
			return string.Format("{0:X2}{1:X2}{2:X2}", c.r, c.g, c.b);
		}
	}
}
