/*
 * Copies a cat's identity and combat numbers out of its CatData into readonly fields once, at
 * construction, so reassigning those CatData fields later does not change the copies; the CatData
 * itself stays reachable through catData for anything not copied.
 */
namespace Catastrophe
{
    /// <summary>
    /// The fixed numbers a ticker starts from, read once from a cat's data.
    /// </summary>
    public class TickerInit
    {
        public enum TickerType
        {
            Normal = 0,
        }

        public readonly CatData catData;
        public readonly ActorID thisActorID;
        public readonly string name;
        public readonly double normalDamage;
        public readonly float normalAttackDelay;
        public readonly float multiWeight;
        public readonly bool flying;

        public TickerInit(CatData catData)
        {
            this.catData = catData;
            thisActorID = catData.actorID;
            name = catData.name;
            normalDamage = catData.normalDamage;
            normalAttackDelay = catData.attackDelay;
            multiWeight = catData.multiWeight;
            flying = catData.IsFlying;
        }
    }
}
