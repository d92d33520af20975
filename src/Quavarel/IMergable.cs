namespace Quavarel
{
    /// <summary>
    /// Data that can be combined with another entry for the same thing.
    /// </summary>
    public interface IMergable<T>
    {
        bool IsMergableWith(T rhs);

        T MergeWith(T rhs);
    }
}
