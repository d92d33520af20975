/*
 * Fills one bonus row. The bonus value and level feed the translated title, description and level
 * text, and the icon is saturated according to ownership. Every UI reference is optional and is
 * skipped when unassigned.
 */
using System.Collections.Generic;
using Quavarel;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
    /// <summary>
    /// One bonus row of a cat card: its title, description, the level that unlocks it and whether
    /// the cat owns it.
    /// </summary>
    public class CatCardBuffEntry : MonoBehaviour
    {
        public Text title;
        public Text description;
        public Text level;
        public Image icon;
        public GameObject ownedRoot;

        public void SetData(CatBonus bonus, bool owned, bool showLevel = true)
        {
            // Named numbers for the text placeholders; the amounts from AddAmountReplacements are
            // passed alongside them.
            Dictionary<string, double> numbers = new Dictionary<string, double> { { "value", bonus.value }, { "level", bonus.level } };
            Dictionary<string, string> amounts = new Dictionary<string, string>();
            CatLocalizationManager.AddAmountReplacements(bonus.value, ref amounts);
            if (title)
            {
                title.text = CatLocalizationManager.Get.Translate(bonus.titleID, amounts, numbers);
            }
            if (description)
            {
                description.text = CatLocalizationManager.Get.Translate(bonus.descID, amounts, numbers);
            }
            if (level)
            {
                // The level text is still filled while hidden.
                level.gameObject.SetActive(showLevel);
                level.text = CatLocalizationManager.Get.Translate("ui_level_short", null, numbers);
            }
            if (icon)
            {
                // Without a sprite id the icon keeps the sprite it already has.
                if (!string.IsNullOrEmpty(bonus.spriteID))
                {
                    icon.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/ui_atlas_main", bonus.spriteID);
                }
                KoImageTools.SaturateSprite(icon, owned);
            }
            if (ownedRoot)
            {
                ownedRoot.SetActive(owned);
            }
        }
    }
}
