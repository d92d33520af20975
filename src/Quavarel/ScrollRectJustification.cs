namespace Quavarel
{
    /// <summary>
    /// Where a scroll rect puts the object it centres on.
    /// </summary>
    public enum ScrollRectJustification
    {
        LEFT,
        CENTER,
        TOP
    }
}
