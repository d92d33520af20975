namespace Catastrophe
{
    /// <summary>
    /// What turns a cat's attack into damage (its DamageDealer), handed to the card's animations.
    /// </summary>
    public interface ITriggerDamage
    {
    }
}
