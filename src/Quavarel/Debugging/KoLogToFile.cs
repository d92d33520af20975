using System.IO;
using Quavarel.Managers;
using UnityEngine;

namespace Quavarel.Debugging
{
    /// <summary>
    /// Writes every console message of this run to persistentDataPath/log.txt, so that support
    /// mails can attach it.
    /// </summary>
    public class KoLogToFile : KoSingletonManager<KoLogToFile>
    {
        private string mPath;

        protected override void Awake()
        {
            base.Awake();
            mPath = Application.persistentDataPath + "/log.txt";
            File.WriteAllText(mPath, string.Empty);
            Application.logMessageReceived += OnLogMessage;
        }

        protected override void OnDestroy()
        {
            Application.logMessageReceived -= OnLogMessage;
            base.OnDestroy();
        }

        private void OnLogMessage(string condition, string stackTrace, LogType type)
        {
            File.AppendAllText(mPath, type + ": " + condition + "\n" + (type == LogType.Exception ? stackTrace + "\n" : string.Empty));
        }

        /// <summary>
        /// The log written so far.
        /// </summary>
        public string GetSaveContent()
        {
            return File.ReadAllText(mPath);
        }
    }
}
