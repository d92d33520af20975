using UnityEngine;

namespace Quavarel
{
    /// <summary>
    /// Base of the framework's behaviours: the engine messages are virtual so subclasses override
    /// them and call base first.
    /// </summary>
    public class KoBaseMonoBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDestroy()
        {
        }
    }
}
