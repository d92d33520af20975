/*
 * Keeps named sessions, each a map from stat name to a double. Awake loads them from one
 * PlayerPrefs JSON string, and LateUpdate writes them back. Every increment or conditional set
 * reaches all open sessions at once, so a lifetime total and a per-run total grow together. Only
 * persistent sessions are saved, so non-persistent ones start empty on each run.
 */
using System.Collections.Generic;
using Quavarel.Newtonsoft.Json;
using Quavarel.Utils.ActionTypes;
using UnityEngine;

namespace Quavarel.Managers
{
    /// <summary>
    /// Counts named stats in sessions ("lifetime" kept in PlayerPrefs, "game" this run, others by
    /// name), through IncrementStat and the INCREMENT_STAT / SET_STAT_IF events.
    /// </summary>
    public class KoStatManager : KoSingletonManager<KoStatManager>, IEventListener
    {
        /// <summary>
        /// The comparison for SET_STAT_IF, read as that event's first parameter and turned into a
        /// two-argument test by KoMathTools.
        /// </summary>
        public enum Operators
        {
            GreaterThan,
            GreaterThanOrEqual,
            LessThan,
            LessThanOrEqual,
            Equal,
            NotEqual
        }

        /// <summary>
        /// persistent decides whether the session is written to PlayerPrefs and whether changing it
        /// raises mDirty; its public fields are what the JSON holds.
        /// </summary>
        private class Session
        {
            public bool persistent;
            public Dictionary<string, double> stats = new Dictionary<string, double>();
        }

        private const string PREFS_KEY = "KoStatManager";

        private Dictionary<string, Session> mSessions = new Dictionary<string, Session>();
        /// <summary>
        /// Raised by changes to persistent sessions, by any ended session and by ClearContents;
        /// LateUpdate saves and lowers it, so many changes in one frame cost one write.
        /// </summary>
        private bool mDirty;

        protected override void Awake()
        {
            base.Awake();
            // Loading comes first because BeginSession replaces a same-named session with an empty
            // one: lifetime is begun only when storage did not bring it back, while game is begun
            // empty on every Awake.
            if (PlayerPrefs.HasKey(PREFS_KEY))
            {
                mSessions = JsonConvert.DeserializeObject<Dictionary<string, Session>>(PlayerPrefs.GetString(PREFS_KEY));
            }
            if (!DoesSessionExist("lifetime"))
            {
                BeginSession("lifetime", true);
            }
            BeginSession("game", false);

            KoEvents.RegisterEventListener("INCREMENT_STAT", this, epi => IncrementStat(epi.GetParameter<string>(0), epi.GetParameter<double>(1)));
            KoEvents.RegisterEventListener("SET_STAT_IF", this, epi =>
            {
                string stat = epi.GetParameter<string>(1);
                double value = epi.GetParameter<double>(2);
                System.Func<double, double, bool> op = KoMathTools.GetMathOperator(epi.GetParameter<Operators>(0));
                foreach (Session session in mSessions.Values)
                {
                    double current;
                    // The test gets the new value first and the stored one second; a session
                    // lacking the stat always takes the value.
                    if (!session.stats.TryGetValue(stat, out current) || op(value, current))
                    {
                        Set(session, stat, value);
                    }
                }
            });
        }

        protected override void OnDestroy()
        {
            KoEvents.RemoveListener(this);
            base.OnDestroy();
        }

        /// <summary>
        /// Opens the session empty (an open one of that name starts over).
        /// </summary>
        public void BeginSession(string session, bool persistent)
        {
            mSessions[session] = new Session { persistent = persistent };
            // Only a persistent session marks a save, so opening an empty non-persistent one
            // writes nothing.
            mDirty |= persistent;
        }

        public void EndSession(string session)
        {
            // Remove is true whenever a session was there, so ending any session, persistent or
            // not, triggers a save; an unknown name changes nothing.
            mDirty |= mSessions.Remove(session);
        }

        public bool DoesSessionExist(string session)
        {
            return mSessions.ContainsKey(session);
        }

        public bool HasStat(string session, string stat)
        {
            return mSessions.ContainsKey(session) && mSessions[session].stats.ContainsKey(stat);
        }

        public double GetStat(string session, string stat, double defaultValue = 0)
        {
            return HasStat(session, stat) ? mSessions[session].stats[stat] : defaultValue;
        }

        public void IncrementStat(string stat, double amount)
        {
            foreach (Session session in mSessions.Values)
            {
                double current;
                // A missing stat reads as 0: with lifetime kills at 10 and none in game,
                // IncrementStat("kills", 2) gives lifetime 12 and game 2.
                session.stats.TryGetValue(stat, out current);
                Set(session, stat, current + amount);
            }
        }

        public void SetStatValue(string session, string stat, double value)
        {
            // Throws KeyNotFoundException when the session is not open, where GetStat would give
            // its default.
            Set(mSessions[session], stat, value);
        }

        /// <summary>
        /// Empties every session.
        /// </summary>
        public void ClearContents()
        {
            foreach (Session session in mSessions.Values)
            {
                session.stats.Clear();
            }
            mDirty = true;
        }

        /// <summary>
        /// Drops the progress counted for a stat goal in its session.
        /// </summary>
        public void RemoveGoals(KoStatActionType goal)
        {
            Session session;
            if (mSessions.TryGetValue(goal.StatSession, out session))
            {
                session.stats.Remove(goal.StatName);
                mDirty |= session.persistent;
            }
        }

        private void Set(Session session, string stat, double value)
        {
            session.stats[stat] = value;
            mDirty |= session.persistent;
        }

        private void LateUpdate()
        {
            if (mDirty)
            {
                // Only persistent sessions go into the saved map, and each save overwrites the
                // whole stored string.
                Dictionary<string, Session> persistent = new Dictionary<string, Session>();
                foreach (KeyValuePair<string, Session> pair in mSessions)
                {
                    if (pair.Value.persistent)
                    {
                        persistent[pair.Key] = pair.Value;
                    }
                }
                PlayerPrefs.SetString(PREFS_KEY, JsonConvert.SerializeObject(persistent));
                PlayerPrefs.Save();
                mDirty = false;
            }
        }
    }
}
