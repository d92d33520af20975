using System.Collections;
using Quavarel.Managers;

namespace Quavarel
{
    /// <summary>
    /// A system that KoLoader brings up at start: BeginLoad runs as a coroutine, and the load counts
    /// as finished once GetLoadResponse reports loadComplete.
    /// </summary>
    public interface ILoadable
    {
        bool IsLoaded { get; set; }

        IEnumerator BeginLoad();

        LoadResponse GetLoadResponse();

        void ResetData();
    }
}
