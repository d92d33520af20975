namespace Quavarel
{
    /// <summary>
    /// The tips the loading screen rotates through: the constants tip_0, tip_1, … in order.
    /// </summary>
    public class LoadingTips
    {
        public const string tip_0 = "Upgrade your cats to raise their damage.";
        public const string tip_1 = "Defeat the boss before its timer runs out to reach the next location.";
        public const string tip_2 = "Merge copies of a cat to give it more stars.";
        public const string tip_3 = "Your cats keep earning gold while you are away.";
    }
}
