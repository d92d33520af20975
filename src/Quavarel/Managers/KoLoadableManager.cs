using UnityEngine;

namespace Quavarel.Managers
{
    /// <summary>
    /// A singleton manager that KoLoader brings up. In Awake it keeps its object across scene
    /// loads and, when the subclass is an ILoadable, registers with the loader at LoadPrority
    /// (lowest loads first).
    /// </summary>
    public class KoLoadableManager<T> : KoSingletonManager<T> where T : MonoBehaviour
    {
        public virtual int LoadPrority
        {
            get { return 0; }
        }

        /// <summary>
        /// Set by KoLoader once the load has finished with success.
        /// </summary>
        public bool IsLoaded { get; set; }

        protected override void Awake()
        {
            base.Awake();
            DontDestroyOnLoad(transform.root.gameObject);

            ILoadable loadable = this as ILoadable;
            KoLoader loader = KoSingletonManager<KoLoader>.Get;
            if (loadable != null && loader != null)
            {
                loader.Register(loadable, LoadPrority);
            }
        }
    }
}
