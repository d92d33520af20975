/*
 * Looks up a scene object by a string name. Find scans every active GOTarget and returns the first
 * one whose targetName matches, or null when none does.
 */
using UnityEngine;

namespace Quavarel
{
    public class GOTarget : KoBaseMonoBehaviour
    {
        public string targetName;

        public static GOTarget Find(string str)
        {
            GOTarget[] targets = FindObjectsOfType<GOTarget>();

            foreach (GOTarget target in targets)
            {
                if (target.targetName == str)
                {
                    return target;
                }
            }

            return null;
        }
    }
}
