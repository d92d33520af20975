namespace Quavarel
{
    /// <summary>
    /// The screen shapes the layout is tuned for, long side to short side.
    /// </summary>
    public enum AspectRatio
    {
        Landscape_5_4,
        Landscape_4_3,
        Landscape_3_2,
        Landscape_16_10,
        Landscape_16_9,
        Landscape_2_1,
        Landscape_37_18
    }
}
