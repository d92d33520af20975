using UnityEngine;

namespace Quavarel.Core
{
    /// <summary>
    /// A lazily created static singleton for plain classes that take part in updates through
    /// ISingleton.
    /// </summary>
    public abstract class PureSingleton<T> where T : class, Core.ISingleton, new()
    {
        /// <summary>
        /// THIS SINGLETON INSTANCE
        /// </summary>
        private static T _instance = null;
        
        /// <summary>
        /// ONLY EXISTS
        /// </summary>
        public static bool Exists
        {
            get { return (_instance != null) ? true : false; }
        }
        
        /// <summary>
        /// WE GOT WINNING SINGLETON
        /// </summary>
        public static T Get
        {
            get
            {
                // Creation isn't guarded by a lock, so Get is meant to be called from one thread.
                if (_instance == null)
                {
                    _instance = new T();
                }
                
                return _instance;
            }
        }
        
        /// <summary>
        /// "AS IS"
        /// If you don't want a new object to be created because what you're asking for hasn't been used yet, you can use this method to check, which means you're guaranteed not to screw things up if you run it very early in load. If you use the regular Get() method, we might create an empty one that is never populated because of load order.
        /// </summary>
        public static T GetAsIs
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Sets the static _instance to null to remove any reference that may exist between systems.
        /// (They should auto-disable after a call to Dump, anyway)
        /// </summary>
        public static void Dump()
        {
            // After Dump, the next Get builds a new, empty instance.
            _instance = null;
        }

        protected PureSingleton() {}
    }


    /// <summary>
    /// The same lazy singleton as PureSingleton, but without the ISingleton requirement, so no
    /// per-frame update is expected.
    /// </summary>
    public abstract class PureSingletonNoUpdate<T> where T : class, new()
    {
        /// <summary>
        /// THIS SINGLETON INSTANCE
        /// </summary>
        private static T _instance = null;
        
        /// <summary>
        /// ONLY EXISTS
        /// </summary>
        public static bool Exists
        {
            get { return (_instance != null) ? true : false; }
        }
        
        /// <summary>
        /// WE GOT WINNING SINGLETON
        /// </summary>
        public static T Get
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new T();
                }
                
                return _instance;
            }
        }
        
        /// <summary>
        /// "AS IS"
        /// If you don't want a new object to be created because what you're asking for hasn't been used yet, you can use this method to check, which means you're guaranteed not to screw things up if you run it very early in load. If you use the regular Get() method, we might create an empty one that is never populated because of load order.
        /// </summary>
        public static T GetAsIs
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Sets the static _instance to null to remove any reference that may exist between systems.
        /// (They should auto-disable after a call to Dump, anyway)
        /// </summary>
        public static void Dump()
        {
            _instance = null;
        }

        protected PureSingletonNoUpdate() {}
    }

}
