/*
 * A number that can change after creation and raises numberUpdated when it does. The base class
 * holds a constant parsed from its target string; subclasses tie the value to an event counter, a
 * stat in the stat manager, or seconds elapsed on the time tracker's adjusted clock. Instances are
 * created by type number through a lookup that is built lazily from imported classes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;
using UnityEngine.SceneManagement;

namespace Quavarel.Utils
{
    [AutoImport(typeof(KoDynamicNumber))]
    public class KoDynamicNumber : IEventListener, IDisposable
    {
        public enum BaseNumberTypes
        {
            MutableNumber = 0,
            Stat,
            Time,
            Event
        }

        public event Action numberUpdated;

        public Guid GUID { get; protected set; }
        public string target { get; protected set; }
        public virtual int numberType { get { return (int)BaseNumberTypes.MutableNumber; } }
        /// <summary>
        /// The setter fires numberUpdated only on a real change. Writes to _value directly, as in
        /// Initialize, skip the notification.
        /// </summary>
        public virtual double value
        {
            get
            {
                return _value;
            }
            set
            {
                if (value != _value)
                {
                    _value = value;

                    if (numberUpdated != null)
                    {
                        numberUpdated.Invoke();
                    }
                }
            }
        }

        protected double _value;

        static Action<KoDynamicNumber> atr;

        static Dictionary<int, Type> dynamicNumberTypeLookup = null;

        /// <summary>
        /// Builds the type table on the first call from one instance of each imported class; a
        /// later class reporting the same number overwrites the earlier one. An unknown number
        /// returns null rather than throwing.
        /// </summary>
        public static KoDynamicNumber InstantiateDynamicNumber(int numberTypeIdentifier)
        {
            if (dynamicNumberTypeLookup == null)
            {
                UnityImporter unityImporter = new UnityImporter();
                List<KoDynamicNumber> dynamicNumbers = unityImporter.CreateAndImportInstances<KoDynamicNumber>(typeof(KoDynamicNumber));

                dynamicNumberTypeLookup = new Dictionary<int, Type>();
                dynamicNumbers.ForEach(delegate (KoDynamicNumber number)
                {
                    dynamicNumberTypeLookup[number.numberType] = number.GetType();
                });
            }

            KoDynamicNumber retval = null;

            Type type = null;
            dynamicNumberTypeLookup.TryGetValue(numberTypeIdentifier, out type);

            if (type != null)
            {
                retval = Activator.CreateInstance(type) as KoDynamicNumber;
            }

            return retval;
        }

        /// <summary>
        /// Every subclass calls this first, so each instance gets a fresh GUID. The value stays 0
        /// when the target isn't a number: "1,500" parses to 1500 under NumberStyles.Number, while
        /// "abc" yields 0.
        /// </summary>
        public virtual void Initialize(string target)
        {
            this.target = target;
            GUID = Guid.NewGuid();

            double.TryParse(target, NumberStyles.Number, CultureInfo.InvariantCulture, out _value);
        }

        public virtual void Dispose()
        {
            KoEvents.RemoveListener(this);

            numberUpdated = null;
        }
    }

    /// <summary>
    /// Counts dispatches of the event named by target, starting from the target's numeric value,
    /// which is 0 for a plain name.
    /// </summary>
    public class KoEventDynamicNumber : KoDynamicNumber
    {
        public override int numberType { get { return (int)BaseNumberTypes.Event; } }

        public override void Initialize(string target)
        {
            base.Initialize(target);

            KoEvents.RegisterEventListener(target, this, OnEventCalled);
        }

        void OnEventCalled()
        {
            value++;
        }
    }

    /// <summary>
    /// Follows a stat. target is either "stat@session" or a bare stat name, which gets a private
    /// session keyed by this number's GUID.
    /// </summary>
    public class KoStatDynamicNumber : KoDynamicNumber
    {
        public string statSession { get; protected set; }

        public override int numberType { get { return (int)BaseNumberTypes.Stat; } }

        public override void Initialize(string target)
        {
            base.Initialize(target);

            string[] statSessionTargetSplit = target.Split(new char[] { '@' }, 2);

            if (statSessionTargetSplit.Length == 2)
            {
                // Assigns the parameter, not the target property, so the property keeps the full
                // string while the lookups below use only the stat name.
                target = statSessionTargetSplit[0];
                statSession = statSessionTargetSplit[1];
            }
            else
            {
                statSession = string.Format("action-listener-{0}", GUID.ToString());

                Managers.KoSingletonManager<Managers.KoStatManager>.Get.BeginSession(statSession, false);
            }

            // Set through the field, so no numberUpdated fires for the starting value.
            _value = Managers.KoSingletonManager<Managers.KoStatManager>.Get.GetStat(statSession, target);

            KoEvents.RegisterEventListener("INCREMENT_STAT", this, delegate (EventParamsInfo epi)
            {
                // The lambda captures the parameter, so it compares against the stat name after
                // the split.
                if (epi.GetParameter<string>(0) == target)
                {
                    value = Managers.KoSingletonManager<Managers.KoStatManager>.Get.GetStat(statSession, target);
                }
            });
        }

        public override void Dispose()
        {
            base.Dispose();

            // Ends the session only when this number began it; a session named in the target is
            // left alone.
            if (statSession == string.Format("action-listener-{0}", GUID.ToString()))
            {
                Managers.KoSingletonManager<Managers.KoStatManager>.Get.EndSession(statSession);
            }
        }
    }

    /// <summary>
    /// Counts seconds since Initialize on the adjusted clock, updated once a second by a coroutine
    /// hosted on the time tracker.
    /// </summary>
    public class KoTimeDynamicNumber : KoDynamicNumber
    {
        public override int numberType { get { return (int)BaseNumberTypes.Time; } }

        Coroutine heartbeat;
        DateTime adjustedStartTime;

        public override void Initialize(string target)
        {
            base.Initialize(target);

            // The coroutine's first wait means adjustedStartTime, set on the next line, is in
            // place before it is first read.
            heartbeat = Managers.KoSingletonManager<KoContinuousTimeTracker>.Get.StartCoroutine(TimeHeartbeat());
            adjustedStartTime = Managers.KoSingletonManager<KoContinuousTimeTracker>.Get.AdjustedTime;
        }

        public override void Dispose()
        {
            if (Managers.KoSingletonManager<KoContinuousTimeTracker>.Exists)
            {
                Managers.KoSingletonManager<KoContinuousTimeTracker>.Get.StopCoroutine(heartbeat);
            }

            base.Dispose();
        }

        System.Collections.IEnumerator TimeHeartbeat()
        {
            WaitForSeconds waitSeconds = new WaitForSeconds(1);

            while (Managers.KoSingletonManager<KoContinuousTimeTracker>.Exists)
            {
                yield return waitSeconds;

                // Goes through the value setter, so subscribers are notified about once a second.
                value = (Managers.KoSingletonManager<KoContinuousTimeTracker>.Get.AdjustedTime - adjustedStartTime).TotalSeconds;
            }
        }
    }
}
