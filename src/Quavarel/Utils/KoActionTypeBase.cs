/*
 * Abstract base for the strategies a KoActionListener uses to measure progress. Initialize stores
 * the listener and its two callbacks and builds the goal as a KoDynamicNumber from the listener's
 * goal type and target, so the goal itself can change. Whenever the goal changes, the state is
 * re-checked and the update callback fires. RefreshState applies the listener's math operator to
 * progress and goal, and reports only changes in satisfaction.
 */
using System;

namespace Quavarel.Utils
{
    public abstract class KoActionTypeBase : IEventListener, IDisposable
    {
        public abstract int ActionType { get; }

        public KoActionListener ActionListener { get; protected set; }

        public virtual KoDynamicNumber GoalValue { get; protected set; }

        public bool IsSatisfied { get; protected set; }

        protected Action goalUpdatedFunc;
        protected Action<bool> changeSatisfactionState;

        public virtual void Initialize(KoActionListener actionListener, double initialValue, Action<bool> changeSatisfactionState, Action goalUpdatedFunc)
        {
            ActionListener = actionListener;
            this.changeSatisfactionState = changeSatisfactionState;
            this.goalUpdatedFunc = goalUpdatedFunc;

            GoalValue = KoDynamicNumber.InstantiateDynamicNumber(ActionListener.Init.goalType);
            GoalValue.numberUpdated += OnGoalValueUpdated;
            GoalValue.Initialize(ActionListener.Init.goalTarget);
        }

        public virtual void RefreshState()
        {
            if (ActionListener != null)
            {
                bool previousSatisfiedState = IsSatisfied;

                IsSatisfied = KoMathTools.GetMathOperator(ActionListener.Init.mathOperator)
                    .Invoke(GetProgressedValue(), GoalValue.value);

                // The callback runs only on a change, so repeated refreshes with the same outcome
                // stay silent.
                if (IsSatisfied != previousSatisfiedState)
                {
                    changeSatisfactionState.Invoke(IsSatisfied);
                }
            }
        }

        /// <summary>
        /// ActionListener is cleared here, and RefreshState does nothing while it is null.
        /// </summary>
        public virtual void Dispose()
        {
            KoEvents.RemoveListener(this);

            ActionListener = null;
            changeSatisfactionState = null;
            goalUpdatedFunc = null;
            GoalValue.Dispose();
            GoalValue = null;
        }

        public abstract double GetProgressedValue();

        protected virtual void OnGoalValueUpdated()
        {
            RefreshState();

            if (goalUpdatedFunc != null)
            {
                goalUpdatedFunc.Invoke();
            }
        }
    }
}
