/*
 * Logs a bold "Hit Event" message with this object's name whenever Send is called.
 */
using UnityEngine;
using Quavarel;

public class OnEventLogger : KoBaseMonoBehaviour
{
    public void Send()
    {
        Debug.Log("<b>Hit Event</b> " + name);
    }
}
