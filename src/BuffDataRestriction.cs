using Quavarel;

/// <summary>
/// Used to restrict tests to a single BuffData object
/// </summary>
public class BuffDataRestriction : IRestriction<BuffData>
{
    private BuffData buff;

    public BuffDataRestriction( BuffData buff )
    {
        this.buff = buff;
    }

    /// <summary>
    /// Matches by reference equality unless BuffData overloads ==, so an equal copy of the buff is
    /// rejected.
    /// </summary>
    public bool CanUseItem( BuffData obj ) { return ( buff == obj ); }
}
