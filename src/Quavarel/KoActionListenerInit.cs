using Quavarel.Managers;

namespace Quavarel
{
    /// <summary>
    /// The data a KoActionListener is built from: what to watch (action type and target), the goal
    /// (number type and target), how progress is compared with the goal, and whether a reached
    /// result stays fixed.
    /// </summary>
    public class KoActionListenerInit
    {
        public int actionType;
        public string actionTarget;
        public int goalType;
        public string goalTarget;
        public KoStatManager.Operators mathOperator = KoStatManager.Operators.GreaterThanOrEqual;
        public bool isResultFixed;
    }
}
