using System.IO;
using UnityEngine;

namespace Quavarel.Utils
{
    public static class KoObjectTools
    {
        /// <summary>
        /// Whether a local file exists; a "file://" URL is read as its path.
        /// </summary>
        public static bool DoesFileExist(string path)
        {
            return File.Exists(path.StartsWith("file://") ? path.Substring("file://".Length) : path);
        }

        /// <summary>
        /// The object's path in the hierarchy, e.g. "Canvas/Panel/Label".
        /// </summary>
        public static string FullGOName(this Transform transform)
        {
            return transform.parent == null ? transform.name : FullGOName(transform.parent) + "/" + transform.name;
        }
    }
}
