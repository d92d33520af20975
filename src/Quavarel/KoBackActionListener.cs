using System;
using System.Collections.Generic;
using Quavarel.Managers;
using UnityEngine;

namespace Quavarel
{
    /// <summary>
    /// The device back button (Escape): a press runs the most recently enqueued action that is
    /// still queued; an action stays queued until its owner dequeues it.
    /// </summary>
    public class KoBackActionListener : KoSingletonManager<KoBackActionListener>
    {
        private readonly List<KeyValuePair<Guid, Action>> mActions = new List<KeyValuePair<Guid, Action>>();

        public Guid EnqueueAction(Action action)
        {
            Guid guid = Guid.NewGuid();
            mActions.Add(new KeyValuePair<Guid, Action>(guid, action));
            return guid;
        }

        public void Dequeue(Guid guid)
        {
            mActions.RemoveAll(a => a.Key == guid);
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape) && mActions.Count > 0)
            {
                mActions[mActions.Count - 1].Value();
            }
        }
    }
}
