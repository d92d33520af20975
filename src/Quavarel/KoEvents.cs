using System;
using System.Collections.Generic;

namespace Quavarel
{
    /// <summary>
    /// Global events by name (case-sensitive; the framework's own use "area|NAME", e.g.
    /// "loader|LOADING_COMPLETE"). Handlers run at once, in registration order; one added during a
    /// dispatch first runs on the next, one removed is not called. Handlers of a destroyed engine
    /// object are dropped instead of called.
    /// </summary>
    public static class KoEvents
    {
        public delegate void EventWithMessage(EventParamsInfo epi);

        private class Registration
        {
            public IEventListener listener;
            public Delegate handler;
        }

        private static Dictionary<string, List<Registration>> sEvents = new Dictionary<string, List<Registration>>();

        public static void RegisterEventListener(string eventName, IEventListener el, EventWithMessage eventWithMessage)
        {
            Add(eventName, el, eventWithMessage);
        }

        /// <summary>
        /// A handler without parameters (a lambda "() =&gt; …" or a void() method). It is typed
        /// Delegate so that "delegate { … }" binds to the EventWithMessage form.
        /// </summary>
        public static void RegisterEventListener(string eventName, IEventListener el, Delegate eventWithoutMessage)
        {
            Add(eventName, el, eventWithoutMessage);
        }

        public static bool UnregisterEventListener(string eventName, IEventListener el, EventWithMessage eventWithMessage)
        {
            return Remove(eventName, el, eventWithMessage);
        }

        public static bool UnregisterEventListener(string eventName, IEventListener el, Delegate eventWithoutMessage)
        {
            return Remove(eventName, el, eventWithoutMessage);
        }

        /// <summary>
        /// Drops every handler the listener registered.
        /// </summary>
        public static void RemoveListener(IEventListener el)
        {
            foreach (List<Registration> list in sEvents.Values)
            {
                list.RemoveAll(r => r.listener == el);
            }
        }

        public static void DispatchEvent(string eventName, params object[] parameters)
        {
            List<Registration> list;
            if (!sEvents.TryGetValue(eventName, out list) || list.Count == 0)
            {
                return;
            }

            EventParamsInfo epi = new EventParamsInfo(parameters);
            foreach (Registration registration in list.ToArray())
            {
                UnityEngine.Object unityObject = registration.listener as UnityEngine.Object;
                if (!list.Contains(registration))
                {
                    continue;
                }
                if (!ReferenceEquals(unityObject, null) && unityObject == null)
                {
                    list.Remove(registration);
                    continue;
                }

                if (registration.handler is EventWithMessage)
                {
                    ((EventWithMessage)registration.handler)(epi);
                }
                else if (registration.handler is Action)
                {
                    ((Action)registration.handler)();
                }
                else
                {
                    registration.handler.DynamicInvoke();
                }
            }
        }

        /// <summary>
        /// Forgets every registration (used when the game restarts).
        /// </summary>
        public static void Shutdown()
        {
            sEvents.Clear();
        }

        private static void Add(string eventName, IEventListener el, Delegate handler)
        {
            List<Registration> list;
            if (!sEvents.TryGetValue(eventName, out list))
            {
                list = new List<Registration>();
                sEvents[eventName] = list;
            }
            list.Add(new Registration { listener = el, handler = handler });
        }

        private static bool Remove(string eventName, IEventListener el, Delegate handler)
        {
            List<Registration> list;
            return sEvents.TryGetValue(eventName, out list)
                && list.RemoveAll(r => r.listener == el && Equals(r.handler, handler)) > 0;
        }
    }
}
