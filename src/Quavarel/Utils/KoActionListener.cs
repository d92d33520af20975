/*
 * Tracks progress toward one goal described by a KoActionListenerInit. A static constructor builds
 * a table of prototype action types imported for this class, keyed by their ActionType number.
 * Each listener clones the matching type, hands it callbacks, and then relays its satisfaction
 * changes and progress updates as events. Init.isResultFixed decides whether completion stays
 * fixed once reached or may revert. After Dispose, the listener reports the progress captured at
 * its last completion change and ignores further callbacks.
 */
using System;
using System.Collections.Generic;
using Quavarel.Newtonsoft.Json;

namespace Quavarel.Utils
{
    public class KoActionListener : IEventListener, IDisposable
    {
        public enum BaseActionListenerTypes
        {
            Stat = 0,
            Time,
            Event
        }

        public delegate void ActionListenerEvent(KoActionListener listener, bool isSatisfied);
        public event ActionListenerEvent onActionListenerUpdated;
        public event ActionListenerEvent onActionListenerSatisfied;

        public KoActionListenerInit Init { get; protected set; }

        public Guid GUID { get; protected set; }
        public DateTime TimeStarted { get; protected set; }
        public bool IsCompleted { get; protected set; }
        public bool IsDisposed { get; protected set; }
        public bool IsInitialized { get; protected set; }

        /// <summary>
        /// Reading this property also caches the live progress in initialValue; writing it sets
        /// initialValue directly.
        /// </summary>
        [JsonProperty("ProgressedValue")]
        protected double ProgressedValue { get { return initialValue = actionType != null ? actionType.GetProgressedValue() : 0; } set { initialValue = value; } }

        public double Goal { get { return actionType != null ? actionType.GoalValue.value : 0; } }

        protected double initialValue = 0;
        protected KoActionTypeBase actionType;

        /// <summary>
        /// Progress snapshot taken whenever completion changes, and returned by GetProgressedValue
        /// after Dispose.
        /// </summary>
        double completedValue;

        static Dictionary<int, KoActionTypeBase> actionTypeLookup;

        /// <summary>
        /// Each imported instance serves only as a prototype in the lookup. Dictionary.Add throws
        /// if two types report the same ActionType number, which makes the static constructor fail.
        /// </summary>
        static KoActionListener()
        {
            actionTypeLookup = new Dictionary<int, KoActionTypeBase>();

            UnityImporter unityImporter = new UnityImporter();
            List<KoActionTypeBase> actionTypes = unityImporter.CreateAndImportInstances<KoActionTypeBase>(typeof(KoActionListener));

            actionTypes.ForEach(delegate (KoActionTypeBase actionType)
            {
                actionTypeLookup.Add(actionType.ActionType, actionType);
            });
        }

        /// <summary>
        /// Creates a fresh instance of the prototype's type through its parameterless constructor,
        /// so listeners never share action-type state. An unknown number throws
        /// UnknownActionTypeException.
        /// </summary>
        static KoActionTypeBase InstantiateActionType(int actionType)
        {
            KoActionTypeBase retval = null;

            actionTypeLookup.TryGetValue(actionType, out retval);

            if (retval != null)
            {
                retval = (KoActionTypeBase)Activator.CreateInstance(retval.GetType());
            }
            else
            {
                throw new UnknownActionTypeException(actionType);
            }

            return retval;
        }

        /// <summary>
        /// Marked obsolete as an error so that ordinary code can't call it; if it is reached
        /// anyway, it throws, so a listener can't be rebuilt this way.
        /// </summary>
        [Obsolete("For JSON.net only", true)]
        public KoActionListener()
        {
            throw new NotSupportedException("KoActionListeners can not be serialized");
        }

        /// <summary>
        /// Records the start time on the time tracker's adjusted clock, which time-based action
        /// types measure from, and then initializes at once.
        /// </summary>
        public KoActionListener(KoActionListenerInit init)
        {
            this.Init = init;
            this.GUID = Guid.NewGuid();
            this.TimeStarted = Managers.KoSingletonManager<KoContinuousTimeTracker>.Get.AdjustedTime;

            Initialize();
        }

        ~KoActionListener()
        {
        }

        /// <summary>
        /// Only the first call has an effect: it unregisters events, drops subscribers and disposes
        /// the action type. completedValue is kept for later reads.
        /// </summary>
        public virtual void Dispose()
        {
            if (!IsDisposed)
            {
                KoEvents.RemoveListener(this);

                onActionListenerUpdated = null;
                onActionListenerSatisfied = null;

                if (actionType != null)
                {
                    actionType.Dispose();
                }

                actionType = null;

                IsDisposed = true;
            }
        }

        /// <summary>
        /// Passes initialValue to the action type, then evaluates once, so a goal that is already
        /// met completes immediately. A second call throws.
        /// </summary>
        public virtual void Initialize()
        {
            if (!IsInitialized)
            {
                actionType = InstantiateActionType(this.Init.actionType);
                actionType.Initialize(this, initialValue, ChangeSatisfactionState, OnGoalUpdated);

                IsInitialized = true;

                RefreshState();
            }
            else
            {
                throw new NotSupportedException("KoActionListener is already initialized");
            }
        }

        public virtual double GetProgressedValue()
        {
            if (IsDisposed)
            {
                return this.completedValue;
            }

            // Also caches the value in initialValue.
            return initialValue = actionType.GetProgressedValue();
        }

        public virtual void RefreshState()
        {
            if (!IsDisposed)
            {
                // Once the listener has completed with a fixed result, the action type is no
                // longer re-checked.
                if (!IsCompleted || !Init.isResultFixed)
                {
                    actionType.RefreshState();
                }
            }
        }

        protected void ChangeSatisfactionState(bool isSatisfied)
        {
            if (!IsDisposed)
            {
                // Two transitions are accepted: becoming satisfied while not completed, and losing
                // satisfaction while completed when the result isn't fixed. For example, with
                // isResultFixed set, a stat that drops below the goal after completion leaves
                // IsCompleted true.
                if ((isSatisfied && !IsCompleted) || (!isSatisfied && IsCompleted && !Init.isResultFixed))
                {
                    IsCompleted = isSatisfied;

                    if (onActionListenerSatisfied != null)
                    {
                        onActionListenerSatisfied.Invoke(this, IsCompleted);
                    }

                    this.completedValue = ProgressedValue;
                }
            }
        }

        protected void OnGoalUpdated()
        {
            // Don't send on this delegate if we are completed, we will lose the finalized values
            if (!IsDisposed && !IsCompleted)
            {
                if (onActionListenerUpdated != null)
                {
                    onActionListenerUpdated.Invoke(this, IsCompleted);
                }
            }
        }

        public class UnknownActionTypeException : Exception
        {
            public UnknownActionTypeException(int actionType) : base(string.Format("Unknown action type {0}", actionType)) { }
        }
    }
}
