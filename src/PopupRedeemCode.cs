/*
 * Redeems a typed code through the singleton manager and reports the outcome in a separate simple
 * okay popup spawned on the fullscreen UI layer. ClickClaim maps each result to a localized title
 * and description. Only a successful claim fetches the code's data and builds numbered amount
 * replacements for that code's own title and description keys. While enabled, the popup pushes a
 * Popup game phase and pops it when disabled, so enables and disables must stay paired. It also
 * closes itself with its animation when a dialogue entity starts.
 */
using Quavarel;
using Quavarel.Core;
using Quavarel.Managers;
using Quavarel.UI;

using System.Collections.Generic;

using UnityEngine.UI;

using Catastrophe;

using UnityEngine;

public class PopupRedeemCode : UIPopupBase, IEventListener
{
    public const string UI_CODE_ALREADY_CLAIMED = "ui_code_already_claimed";

    public const string UI_CODE_EXPIRED = "ui_code_expired";

    public const string UI_CODE_NOT_FOUND = "ui_code_not_found";

    public const string UI_CODE_NO_INTERNET = "ui_code_no_internet";

    public const string UI_CODE_UNKNOWN = "ui_code_unknown_error";

    [SerializeField]
    protected InputField inputField;

    public override void OnInitialize(params object[] args)
    {
        base.OnInitialize(args);

        KoEvents.RegisterEventListener("dialogueEntityStarted", this, epi => AnimateAndClose());
    }

    public void ClickClaim()
    {
        // The raw input text is passed as is, with no trimming or empty check here, so an empty
        // field is left to the manager to judge.
        KoRedeemCodeResult result = KoSingletonManager<KoPRManager>.Get.ClaimRewardCode(inputField.text);

        string titleReplacement = CatLocalizationManager.Get.Translate("ui_redeem_code_title");

        string descReplacement = null;

        // The title stays the generic redeem title for every outcome except Successful, which
        // replaces it with the code's own title.
        switch ( result )
        {
            case KoRedeemCodeResult.AlreadyClaimed:
                descReplacement = CatLocalizationManager.Get.Translate(UI_CODE_ALREADY_CLAIMED);
                break;

            case KoRedeemCodeResult.Expired:
                descReplacement = CatLocalizationManager.Get.Translate(UI_CODE_EXPIRED);
                break;

            // Both of these results show the same no-internet message.
            case KoRedeemCodeResult.RequiresInternet:
            case KoRedeemCodeResult.CouldNotFind:
                descReplacement = CatLocalizationManager.Get.Translate(UI_CODE_NO_INTERNET);
                break;

            case KoRedeemCodeResult.Successful:
                // The code is looked up again with the same input text to get its title key,
                // description key and reward list.
                KoRedeemCodeData data = KoSingletonManager<KoPRManager>.Get.GetRedeemCodeData(inputField.text);
                Dictionary<string, string> replacements = GetReplacements(data);
                titleReplacement = CatLocalizationManager.Get.Translate(data.TitleID, replacements);
                descReplacement = CatLocalizationManager.Get.Translate(data.DescriptionID, replacements);
                break;

            default:
                descReplacement = CatLocalizationManager.Get.Translate(UI_CODE_UNKNOWN);
                break;
        }

        IUIPrototype proto = KoSingletonManager<GlobalUI>.Get.FullscreenUI.GetPrototype("ui_popup_simple_okay");

        KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn(proto, titleReplacement, descReplacement);
    }

    protected Dictionary<string, string> GetReplacements(KoRedeemCodeData data)
    {
        Dictionary<string, string> replacements = new Dictionary<string, string>();

        // Each reward gets indexed keys, so two rewards give amount0 and absAmount0, then amount1
        // and absAmount1, while the compound and absCompound key names are the same on every pass.
        for ( int i = 0; i < data.rewards.Count; i++ )
        {
            CatLocalizationManager.AddAmountReplacements(data.rewards[i].Quantity, ref replacements, 
                "amount"+i, 
                "absAmount"+i, 
                "compound", 
                "absCompound");
        }

        return replacements;
    }

    private void OnEnable()
    {
        PureSingletonNoUpdate<GamePhases>.Get.Push(GamePhase.Popup, true);
    }

    private void OnDisable()
    {
        PureSingletonNoUpdate<GamePhases>.Get.Pop(true);
    }
}
