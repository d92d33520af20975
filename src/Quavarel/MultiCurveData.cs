using System;
using System.Collections.Generic;

namespace Quavarel
{
    /// <summary>
    /// A named curve whose variable sets each start at their own Level (StaticData/MultiCurves).
    /// </summary>
    [Serializable]
    public class MultiCurveData
    {
        public string id;
        public List<Curve.VariableSet> variables;
    }
}
