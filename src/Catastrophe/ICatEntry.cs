namespace Catastrophe
{
    /// <summary>
    /// A cat as a list entry: the instance and the stars it shows.
    /// </summary>
    public interface ICatEntry
    {
        CatInstance Instance { get; }
        int NumberOfBoostedStars { get; }
    }
}
