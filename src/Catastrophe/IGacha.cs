namespace Catastrophe
{
    /// <summary>
    /// The summoning machine handed to the game at start.
    /// </summary>
    public interface IGacha
    {
    }
}
