/*
 * An action type that counts occurrences of a named event. Each dispatch of the event named by the
 * listener's actionTarget adds one to the progress, which starts at the listener's initial value.
 * The goal-updated callback fires before the state is re-evaluated.
 */
using System;

namespace Quavarel.Utils.ActionTypes
{
    [AutoImport(typeof(KoActionListener))]
    public sealed class KoEventActionType : KoActionTypeBase
    {
        public override int ActionType { get { return (int)KoActionListener.BaseActionListenerTypes.Event; } }

        private double progressedValue = 0;

        public override void Initialize(KoActionListener actionListener, double initialValue, Action<bool> changeSatisfactionState, Action goalUpdatedFunc)
        {
            base.Initialize(actionListener, initialValue, changeSatisfactionState, goalUpdatedFunc);

            // Starting from initialValue lets counting continue from progress the listener was
            // given.
            progressedValue = initialValue;

            KoEvents.RegisterEventListener(ActionListener.Init.actionTarget, this, OnEventCalled);
        }

        public override double GetProgressedValue()
        {
            return progressedValue;
        }

        void OnEventCalled()
        {
            progressedValue++;

            goalUpdatedFunc?.Invoke();

            RefreshState();
        }

        public override void RefreshState()
        {
            if (ActionListener != null)
            {
                // A goal of zero is handled by comparing progress against 1 instead. For example,
                // with an operator that tests progress >= target, the first event (progress 1)
                // satisfies it.
                if (GoalValue.value == 0)
                {
                    bool previousSatisfiedState = IsSatisfied;

                    IsSatisfied = KoMathTools.GetMathOperator(ActionListener.Init.mathOperator)
                        .Invoke(GetProgressedValue(), 1);

                    if (IsSatisfied != previousSatisfiedState)
                    {
                        changeSatisfactionState.Invoke(IsSatisfied);
                    }
                }
                else
                {
                    base.RefreshState();
                }
            }
        }
    }
}
