namespace Catastrophe
{
    /// <summary>
    /// What a catabase entry shows now, so it is only redrawn when one of these changes.
    /// </summary>
    public class CatabaseEntryUIState
    {
        public string catPortraitAtlas;
        public string portraitSpriteID;
        public CatRarity defaultRarity;
        public ActorTrait typeTrait;
    }
}
