using System.Collections.Generic;

namespace Catastrophe
{
    /// <summary>
    /// A section of the shop tab (StaticData/ShopCategories) and the shop items listed in it.
    /// </summary>
    public class ShopCategoryData
    {
        public ShopCategory category;
        public string titleLocalizationID;
        public List<string> shopItemIDs = new List<string>();
    }
}
