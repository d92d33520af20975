namespace Catastrophe
{
    /// <summary>
    /// The arena's cat slots, numbered 1 to 24 so that (int)id - 1 is the slot's index.
    /// </summary>
    public enum CatSlotID
    {
        NotSet = -2,
        None = -1,
        Null = 0,
        CatSlot01 = 1,
        CatSlot02 = 2,
        CatSlot03 = 3,
        CatSlot04 = 4,
        CatSlot05 = 5,
        CatSlot06 = 6,
        CatSlot07 = 7,
        CatSlot08 = 8,
        CatSlot09 = 9,
        CatSlot10 = 10,
        CatSlot11 = 11,
        CatSlot12 = 12,
        CatSlot13 = 13,
        CatSlot14 = 14,
        CatSlot15 = 15,
        CatSlot16 = 16,
        CatSlot17 = 17,
        CatSlot18 = 18,
        CatSlot19 = 19,
        CatSlot20 = 20,
        CatSlot21 = 21,
        CatSlot22 = 22,
        CatSlot23 = 23,
        CatSlot24 = 24,
    }
}
