namespace Quavarel.Utils
{
    /// <summary>
    /// The oldest build the backend still serves, read from the title data "ServerMinimumVersion".
    /// When required is false, an older build may still be played. message is a localisation key
    /// or literal text.
    /// </summary>
    public class ServerMinimumVersion
    {
        public string version;
        public bool required;
        public string message;
    }
}
