/*
 * Each public extension returns a new string with the text enclosed in one tag pair, and calls
 * nest from the inside out: "hi".bold().red() gives "<color=red><b>hi</b></color>".
 */
namespace Quavarel.Extensions.RichString
{
    /// <summary>
    /// Wraps text in the engine's rich-text tags.
    /// </summary>
    public static class RichString
    {
        public static string bold(this string text)
        {
            return "<b>" + text + "</b>";
        }

        public static string italics(this string text)
        {
            return "<i>" + text + "</i>";
        }

        public static string red(this string text)
        {
            return Color(text, "red");
        }

        public static string green(this string text)
        {
            return Color(text, "green");
        }

        public static string blue(this string text)
        {
            return Color(text, "blue");
        }

        /// <summary>
        /// The colour name is inserted as given, and the text is not escaped.
        /// </summary>
        private static string Color(string text, string color)
        {
            return "<color=" + color + ">" + text + "</color>";
        }
    }
}
