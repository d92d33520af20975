/*
 * Logs a bold-tagged message with the object's name each time this component is enabled or
 * disabled.
 */
using System.Diagnostics;
using UnityEngine;

namespace Quavarel
{
    public class SetActiveLogger : KoBaseMonoBehaviour
    {
        public SetActiveLogger()
        {
        }

        public void OnEnable()
        {
            UnityEngine.Debug.Log("<b>OnEnable</b> " + name);
        }

        public void OnDisable()
        {
            UnityEngine.Debug.Log("<b>OnDisable</b> " + name);
        }
    }
}
