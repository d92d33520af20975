using Catastrophe;

/// <summary>
/// A cat's faction. Each value equals its ActorTrait Faction_ value (CatData.IsFaction casts
/// across).
/// </summary>
public enum CatFaction
{
    None = ActorTrait.None,
    Halloween = ActorTrait.Faction_Halloween,
    Norse = ActorTrait.Faction_Norse,
    Military = ActorTrait.Faction_Military,
    Thanksgiving = ActorTrait.Faction_Thanksgiving,
    Holiday = ActorTrait.Faction_Holiday,
    Media = ActorTrait.Faction_Media,
    Prestige = ActorTrait.Faction_Prestige,
    Greek = ActorTrait.Faction_Greek,
    Medieval = ActorTrait.Faction_Medieval,
    Meme = ActorTrait.Faction_Meme,
    Scifi = ActorTrait.Faction_Scifi,
}
