/*
 * Shows either a known cat, with its portrait and the frame tinted in its rarity color, or an
 * unknown pull, with a question mark and the frame tinted for the minimum rarity. Each Refresh
 * overload sets both the question mark and the portrait visibility for its own mode, so the two
 * can be called in any order.
 */
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
    /// <summary>
    /// A cat portrait in a rarity frame, or a question mark in the frame of the rarity a box
    /// promises at least.
    /// </summary>
    public class ShopCatPreview : MonoBehaviour
    {
        [SerializeField] protected Image portrait;
        [SerializeField] protected Image frame;
        [SerializeField] protected GameObject questionMark;

        /// <summary>
        /// Shows the cat; ActorID.Null empties the preview.
        /// </summary>
        public void Refresh(ActorID actorID)
        {
            CatData data = actorID != ActorID.Null ? KoSingletonManager<CharacterManager>.Get.GetCatData(actorID) : null;
            if (questionMark)
            {
                questionMark.SetActive(false);
            }
            if (portrait)
            {
                // With ActorID.Null the portrait is hidden, and the frame below keeps whatever
                // color it had.
                portrait.gameObject.SetActive(data != null);
                if (data != null)
                {
                    portrait.sprite = KoAssetLoader.LoadSpriteFromAtlas(data.catPortraitAtlas, data.portraitSpriteID);
                }
            }
            if (frame && data != null)
            {
                frame.color = data.rarityColor;
            }
        }

        public void Refresh(CatRarity minimumRarity)
        {
            if (questionMark)
            {
                questionMark.SetActive(true);
            }
            if (portrait)
            {
                portrait.gameObject.SetActive(false);
            }
            // A rarity without data leaves the frame color unchanged.
            RarityData rarity = KoSingletonManager<CharacterManager>.Get.GetCatRarityData(minimumRarity);
            if (frame && rarity != null)
            {
                frame.color = rarity.rarityColor;
            }
        }

        /// <summary>
        /// Greys out or restores the portrait and the frame together.
        /// </summary>
        public void SaturateImages(bool saturated)
        {
            KoImageTools.SaturateSprite(portrait, saturated);
            KoImageTools.SaturateSprite(frame, saturated);
        }
    }
}
