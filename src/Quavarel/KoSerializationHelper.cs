using System;
using System.Collections.Generic;
using System.Reflection;
using Quavarel.Utils;

namespace Quavarel
{
    /// <summary>
    /// Routes a system's Save and Load to its [VersionedSaveMethod]/[VersionedLoadMethod] methods.
    /// Load calls the method tagged with the save's version, or else the one with the newest
    /// version not above it (a save older than every tag goes to the oldest). Save calls the method
    /// with the newest tag.
    /// </summary>
    public class KoSerializationHelper
    {
        /// <summary>The format assumed for a save that does not say which format it is in.</summary>
        public Version fallbackSaveVersionFormat;

        protected object target;
        protected Dictionary<uint, Action<KoLoadingContext>> loadMethods = new Dictionary<uint, Action<KoLoadingContext>>();
        protected Dictionary<uint, Action<KoSavingContext>> saveMethods = new Dictionary<uint, Action<KoSavingContext>>();

        public KoSerializationHelper(object target)
        {
            this.target = target;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                foreach (MethodInfo method in type.GetMethods(flags))
                {
                    foreach (VersionedLoadMethodAttribute attribute in method.GetCustomAttributes<VersionedLoadMethodAttribute>(false))
                    {
                        if (!loadMethods.ContainsKey(attribute.Version.AsUInt))
                        {
                            loadMethods[attribute.Version.AsUInt] = (Action<KoLoadingContext>)method.CreateDelegate(typeof(Action<KoLoadingContext>), target);
                        }
                    }
                    foreach (VersionedSaveMethodAttribute attribute in method.GetCustomAttributes<VersionedSaveMethodAttribute>(false))
                    {
                        if (!saveMethods.ContainsKey(attribute.Version.AsUInt))
                        {
                            saveMethods[attribute.Version.AsUInt] = (Action<KoSavingContext>)method.CreateDelegate(typeof(Action<KoSavingContext>), target);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The save's format number, or fallbackSaveVersionFormat when it has none.
        /// </summary>
        public virtual Version GetVersionFromLoadContext(KoLoadingContext context)
        {
            return context.saveFormatVersion ?? fallbackSaveVersionFormat;
        }

        public void Load(KoLoadingContext context)
        {
            uint version = GetVersionFromLoadContext(context).AsUInt;
            uint chosen = uint.MaxValue;
            bool found = false;
            foreach (uint tagged in loadMethods.Keys)
            {
                if (tagged <= version && (!found || tagged > chosen))
                {
                    chosen = tagged;
                    found = true;
                }
            }
            if (!found)
            {
                foreach (uint tagged in loadMethods.Keys)
                {
                    chosen = Math.Min(chosen, tagged);
                }
            }
            KoLogger.Log("Serialization", string.Format("[KoSerializationHelper] {0} loads version {1} with the method for {2}", target.GetType().Name, version, chosen));
            loadMethods[chosen](context);
        }

        public void Save(KoSavingContext context)
        {
            uint newest = 0;
            foreach (uint tagged in saveMethods.Keys)
            {
                newest = Math.Max(newest, tagged);
            }
            saveMethods[newest](context);
        }
    }
}
