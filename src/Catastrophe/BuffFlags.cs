using System;

namespace Catastrophe
{
    /// <summary>
    /// When a buff or ability counts: in combat, in the inventory, while its owner is dead.
    /// </summary>
    [Flags]
    public enum BuffFlags
    {
        None = 0,
        ActiveInCombat = 1,
        ActiveInInventory = 2,
        AllowWhileDead = 4,
        Ability = 8,
    }
}
