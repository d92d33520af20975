namespace Catastrophe
{
    /// <summary>
    /// An entry of a UI list that is told its position.
    /// </summary>
    public interface IListIndex
    {
        int ListIndex { set; }
    }
}
