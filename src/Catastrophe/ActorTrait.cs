namespace Catastrophe
{
    /// <summary>
    /// Traits a cat lists in its data. The Type_ and Faction_ values share their numbers with
    /// CatType and CatFaction, which CatData casts across.
    /// </summary>
    public enum ActorTrait
    {
        None = 0,
        All = 1,
        Flying = 2,
        Trample = 3,

        Type_Assault = 10,
        Type_Economy = 11,
        Type_Support = 12,

        Faction_Halloween = 20,
        Faction_Norse = 21,
        Faction_Military = 22,
        Faction_Thanksgiving = 23,
        Faction_Holiday = 24,
        Faction_Media = 25,
        Faction_Prestige = 26,
        Faction_Greek = 27,
        Faction_Medieval = 28,
        Faction_Meme = 29,
        Faction_Scifi = 30,
    }
}
