namespace Catastrophe
{
    /// <summary>
    /// Flags kept on the CatBlackboard.
    /// </summary>
    public enum CatBlackboardBoolName
    {
        NoInternet = 0,
    }
}
