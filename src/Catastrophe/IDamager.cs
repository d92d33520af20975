namespace Catastrophe
{
    /// <summary>
    /// Something that deals damage to the enemies (a Ticker).
    /// </summary>
    public interface IDamager
    {
    }
}
