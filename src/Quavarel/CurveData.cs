using System;

namespace Quavarel
{
    /// <summary>A named curve with one variable set (StaticData/Curves).</summary>
    [Serializable]
    public class CurveData
    {
        public string id;
        public Curve.VariableSet variables;
    }
}
