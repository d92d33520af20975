/*
 * Shows a cat's buff icon and a localized description of that buff at a chosen star level, with
 * one panel per level highlighted. Initialize must run before SetIndex, because SetIndex reads the
 * stored CatData to work out the buff values for the chosen index.
 */
using System.Collections.Generic;
using Quavarel;
using UnityEngine;
using UnityEngine.UI;

public class CatAbilityPreviewWidget : KoBaseMonoBehaviour
{
    [SerializeField, Header("General")]
    protected Image abilityImage;
    [SerializeField]
    protected Text abilityDesc;

    [SerializeField, Header("Panels")]
    protected Image[] panels;

    protected CatData data;

    public void Initialize(CatData catData)
    {
        data = catData;
        // The sprite is looked up by the data's sprite name in the main UI atlas.
        var sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/ui_atlas_main", data.catBuffSprite);
        abilityImage.sprite = sprite;
    }

    public void SetIndex(int index)
    {
        // The selected panel gets alpha 1 and every other panel alpha 0, so only one shows; for
        // example, index 2 shows only the third panel.
        var active = Color.white;
        active.a = 1f;
        var inactive = Color.white;
        inactive.a = 0f;
        for (int i = 0; i < panels.Length; ++i)
        {
            panels[i].color = i == index ? active : inactive;
        }

        var args = new BuffArguments();
        // Stars are one-based while index is zero-based, so index 0 asks for the 1-star values,
        // computed as if the cat is alive, out of combat and in the inventory.
        args.stars = index + 1;
        args.isAlive = true;
        args.isInCombat = false;
        args.isInInventory = true;

        var buffs = data.GetCatBuffsBeforeModifications(args);
        // Only the first returned buff is described; the star index picks its multiplier.
        var buffData = buffs[0].Buff;
        var multiplier = buffs[0].GetBuffValueByStarIndex(index);

        // A buff that is not AbilityData keeps a duration of 0.
        double duration = 0;
        if (buffData is AbilityData)
        {
            duration = (buffData as AbilityData).effectDuration;
        }
        
        var paramsDict = new Dictionary<string, string>()
        {
                { "duration", duration.ToString("N0") }
        };

        // Amount placeholders for the multiplier are merged into the same dictionary before the
        // description key is translated.
        CatLocalizationManager.AddAmountReplacements(multiplier, ref paramsDict);
       
        abilityDesc.text = CatLocalizationManager.Get.Translate(data.catBuffDesc, paramsDict);
    }
}
