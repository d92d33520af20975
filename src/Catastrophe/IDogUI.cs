namespace Catastrophe
{
    /// <summary>
    /// The on-screen enemy that an EnemyInstance of the current group is drawn as.
    /// </summary>
    public interface IDogUI
    {
        ActorPosition ActorPos { get; set; }
        void SetActorPosition(ActorPosition actorPos, bool animate);
        void DespawnDeath();
        void RemoveFromContainer();
    }
}
