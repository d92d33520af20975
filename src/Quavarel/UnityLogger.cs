using UnityEngine;

namespace Quavarel
{
    /// <summary>
    /// Sends the game code's Logger levels to the engine console.
    /// </summary>
    public static class UnityLogger
    {
        public static void Install()
        {
            Logger.infoHandler = Debug.Log;
            Logger.warningHandler = Debug.LogWarning;
            Logger.errorHandler = Debug.LogError;
        }
    }
}
