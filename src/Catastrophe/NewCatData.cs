namespace Catastrophe
{
    /// <summary>
    /// A cat handed to a slot to be placed there.
    /// </summary>
    public class NewCatData
    {
        public readonly CatInstance catInstance;

        public NewCatData(CatInstance catInstance)
        {
            this.catInstance = catInstance;
        }
    }
}
