namespace Catastrophe
{
    /// <summary>
    /// Formats a number the short way ("1.25 K") and remembers the last one, so a label is only
    /// rebuilt when its value changes.
    /// </summary>
    public class FriendlyNum
    {
        private readonly bool mFloor;
        private bool mHasValue;
        private double mValue;

        /// <param name="floor">Whole numbers with a scale ("1 K") instead of two decimals.</param>
        public FriendlyNum(bool floor)
        {
            mFloor = floor;
        }

        public bool IsCached(double value)
        {
            return mHasValue && mValue == value;
        }

        public string CreateString(double value)
        {
            string number, scale;
            return CreateString(value, out number, out scale);
        }

        public string CreateString(double value, out string number, out string scale)
        {
            if (mFloor)
            {
                MathTools.CreateFriendlyNumFloorString(value, out number, out scale);
            }
            else
            {
                MathTools.CreateFriendlyNumString(value, out number, out scale);
            }
            mHasValue = true;
            mValue = value;
            return string.IsNullOrEmpty(scale) ? number : number + " " + scale;
        }
    }
}
