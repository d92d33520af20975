using System;

/// <summary>
/// The player's history with one shop entry, saved with the player.
/// </summary>
public class ShopItemContext
{
    public string shopItemID;
    public int timesInteracted;
    public int timesPurchased;
    public DateTime lastTimeInteracted;
    public DateTime lastTimePurchased;
}
