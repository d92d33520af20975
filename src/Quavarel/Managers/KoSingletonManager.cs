using System;
using System.Reflection;
using UnityEngine;

namespace Quavarel.Managers
{
    /// <summary>
    /// One live instance per type. In Awake an instance registers itself under its own type and
    /// under every base type up to T, so a derived manager (CatSerializationManager) is found both
    /// as KoSingletonManager&lt;KoSerializationManager&gt; and under its own name. The latest Awake
    /// wins; OnDestroy clears the entries that still point at this instance.
    /// </summary>
    public class KoSingletonManager<T> : KoBaseMonoBehaviour where T : MonoBehaviour
    {
        #region Static
        private static T sInstance;

        /// <summary>
        /// The registered instance, or the first one in the scene that has not registered yet, or
        /// null.
        /// </summary>
        public static T Get
        {
            get { return sInstance != null ? sInstance : FindObjectOfType<T>(); }
        }

        /// <summary>
        /// The registered instance only; null if none has registered.
        /// </summary>
        public static T GetAsIs
        {
            get { return sInstance != null ? sInstance : null; }
        }

        public static bool Exists
        {
            get { return sInstance != null; }
        }

        /// <summary>
        /// Destroys every instance of T and forgets the registered one.
        /// </summary>
        public static void Dump()
        {
            foreach (T instance in FindObjectsOfType<T>())
            {
                Destroy(instance);
            }
            sInstance = null;
        }
        #endregion

        protected override void Awake()
        {
            base.Awake();
            SetRegistered(this, true);
        }

        protected override void OnDestroy()
        {
            SetRegistered(this, false);
            base.OnDestroy();
        }

        /// <summary>
        /// Walks from the instance's own type up to T (skipping generic bases) and sets (or clears) each closed
        /// KoSingletonManager's instance.
        /// </summary>
        private static void SetRegistered(MonoBehaviour instance, bool register)
        {
            for (Type type = instance.GetType(); type != typeof(KoSingletonManager<T>); type = type.BaseType)
            {
                if (type.IsGenericType)
                {
                    continue;
                }
                FieldInfo field = typeof(KoSingletonManager<>).MakeGenericType(type)
                    .GetField("sInstance", BindingFlags.NonPublic | BindingFlags.Static);
                object current = field.GetValue(null);
                if (register)
                {
                    field.SetValue(null, instance);
                }
                else if (ReferenceEquals(current, instance))
                {
                    field.SetValue(null, null);
                }
            }
        }
    }
}
