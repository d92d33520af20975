namespace Quavarel.UI
{
    /// <summary>
    /// A UI motion that can be set to any point of its run; a UIAnimator plays it over time.
    /// </summary>
    public interface IUIAnimation
    {
        float Duration { get; }

        /// <summary>Puts the target at the given point, 0 = start, 1 = end.</summary>
        void Apply(float progress);
    }
}
