/*
 * An action type that tracks a named stat in the stat manager. actionTarget is either
 * "stat@session", which names an existing session, or a bare stat name; for a bare name, a private
 * session keyed by the listener's GUID is begun here and ended on Dispose. Progress is the
 * session's stat plus the initial value. Each INCREMENT_STAT event for this stat fires the update
 * callback and a re-check.
 */
using System;

namespace Quavarel.Utils.ActionTypes
{
    [AutoImport(typeof(KoActionListener))]
    public sealed class KoStatActionType : KoActionTypeBase
    {
        public override int ActionType { get { return (int)KoActionListener.BaseActionListenerTypes.Stat; } }

        public string StatSession { get; private set; }
        public string StatName { get; private set; }

        double initialValue;

        public override void Initialize(KoActionListener actionListener, double initialValue, Action<bool> changeSatisfactionState, Action goalUpdatedFunc)
        {
            base.Initialize(actionListener, initialValue, changeSatisfactionState, goalUpdatedFunc);
            // Kept because progress counts from it: with an initial value of 3 and the stat at 2,
            // progress is 5.
            this.initialValue = initialValue;

            // A count of 2 cuts only at the first '@', so "coins@shop@eu" gives stat "coins" and
            // session "shop@eu".
            string[] statSessionTargetSplit = ActionListener.Init.actionTarget.Split(new char[] { '@' }, 2);

            if (statSessionTargetSplit.Length == 2)
            {
                StatName = statSessionTargetSplit[0];
                StatSession = statSessionTargetSplit[1];
            }
            else
            {
                StatName = ActionListener.Init.actionTarget;
                StatSession = string.Format("action-listener-{0}", ActionListener.GUID.ToString());

                Managers.KoSingletonManager<Managers.KoStatManager>.Get.BeginSession(StatSession, false);
            }

            KoEvents.RegisterEventListener("INCREMENT_STAT", this, delegate (EventParamsInfo epi)
            {
                // The first event parameter is the stat name; increments of other stats are
                // ignored.
                if (epi.GetParameter<string>(0) == StatName)
                {
                    if (this.goalUpdatedFunc != null)
                    {
                        // The update callback is only invoked when one was given.
                        this.goalUpdatedFunc.Invoke();
                    }
                    RefreshState();
                }
            });
        }

        public override double GetProgressedValue()
        {
            return Managers.KoSingletonManager<Managers.KoStatManager>.Get
                .GetStat(StatSession, StatName, 0) + initialValue;
        }

        public override void RefreshState()
        {
            bool previousSatisfiedState = IsSatisfied;

            // Compares the raw stat against the goal minus the initial value, which for
            // comparisons is the same test as progress against goal. For example, a goal of 10
            // with an initial value of 3 means the stat must reach 7.
            IsSatisfied = KoMathTools.GetMathOperator(ActionListener.Init.mathOperator)
                    .Invoke(Managers.KoSingletonManager<Managers.KoStatManager>.Get
                        .GetStat(StatSession, StatName, 0), GoalValue.value - initialValue);

            if (IsSatisfied != previousSatisfiedState)
            {
                changeSatisfactionState.Invoke(IsSatisfied);
            }
        }

        public override void Dispose()
        {
            // Stat cleanup is skipped when no stat manager exists.
            if (Managers.KoSingletonManager<Managers.KoStatManager>.Exists)
            {
                Managers.KoSingletonManager<Managers.KoStatManager>.Get.RemoveGoals(this);

                // Only the private session that this listener began is ended.
                if (StatSession == string.Format("action-listener-{0}", ActionListener.GUID.ToString()))
                    Managers.KoSingletonManager<Managers.KoStatManager>.Get.EndSession(StatSession);

            }

            base.Dispose();
        }
    }
}
