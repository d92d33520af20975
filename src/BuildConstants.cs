/*
 * Holds the game's build identity, asset paths and save-format numbers as compile-time constants,
 * plus a few static readonly values built from them. The version text, the bundle code and the
 * revision are joined into one full build string. The current save format is picked from a list of
 * known format numbers. GetBuild reads the running assembly's version through reflection.
 */
using System.Reflection;
using Quavarel;

public class BuildConstants
{
    /// <summary>
    /// Concatenates "2.17.0." + 34668668 + "." + "9827", giving "2.17.0.34668668.9827". The leading
    /// version text is a literal, so it has to be kept in step by hand with buildVersion and
    /// BUILD_VERSION.
    /// </summary>
    public static readonly string BUILD_VERSION_FULL = "2.17.0." + bundleVersionCode + "." + svnRevision;
    public static readonly Version buildVersion = new Version("2.17.0");
    public static readonly Version saveFormatVersion = new Version(SAVE_FORMAT_VERSION);

    public const bool deviceSleep = false;

    public const string svnRevision = "9827";
    public const int resolutionWidth = 1024;
    public const int resolutionHeight = 640;
    public const int bundleVersionCode = 34668668;

    /// <summary>
    /// Selects the current save format from the constants below. It points to the 2.14.0 format
    /// even though the build is 2.17.0, so it changes only when a newer SAVE_FORMAT constant is
    /// added and chosen here.
    /// </summary>
    public const uint SAVE_FORMAT_VERSION = SAVE_FORMAT_2_14_0;

    // versions - feel free to add more...
    // this version: matches bundleVersionCode and BundleVersion set in Player Settings
    public const string BUILD_VERSION = "2.17.0";

    //Atlases
    public const string MAIN_ATLAS = "Art/UI Atlas/ui_atlas_main";
    public const string NEW_MAIN_ATLAS = "Art/UI Atlas/New UI Atlas";
    public const string MAIN_POPUP_ATLAS = "Art/UI Atlas/main_popupscreen_background";
    public const string MAIN_CARDBACK_ATLAS = "Art/UI Atlas/main_card_back";
    public const string BANNER_ATLAS = "Art/UI Atlas/ui_atlas_banners";
    public const string CAT_PORTRAIT_ATLAS = "Art/UI Atlas/ui_atlas_portraits";
    public const string DIALOGUE_ATLAS = "Art/UI Atlas/ui_atlas_dialogue";
    public const string LANDING_ATLAS = "Art/LandingScreen/ui_atlas_landing_screen";
    public const string SHOP_ATLAS = "Art/Shop/ui_atlas_shop";
    public const string SHOP_BANNERS_ATLAS = "Art/Shop/ui_atlas_shop_banners";
    public const string WELCOME_BACK_ATLAS = "Art/WelcomeBackScreen/ui_atlas_welcome_back";
    public const string PRESTIGE_POWER_ATLAS = "Art/UI Atlas/Prestige Powers";
    public const string CAT_IMAGE_COMPONENTS = "Art/UI Atlas/catlas03";
    public const string EVENT_ATLAS = "Art/UI Atlas/Event_Box";
    public const string NEW_UI_ATLAS = "Art/UI Atlas/newUI/main_atlas";
    public const string NEW_UI_ATLAS_2 = "Art/UI Atlas/newUI/New UI Atlas 2";
    public const string OVERLAY_ATLAS = "Art/UI Atlas/newUI/full_screen_overlay_atlas";
    public const string STORE_ATLAS = "Art/UI Atlas/newUI/store_atlas";
    public const string BANNER_ATLAS_3 = "Art/UI Atlas/newUI/quest_banner_atlas_03";
    public const string BLIMP_ATALS = "Art/UI Atlas/Media & Blimpcat popup";
    public const string CATABASE_ATLAS = "Art/UI Atlas/newUI/catabase_atlas";
    public const string MISSION_ATLAS = "Art/UI Atlas/newUI/mission_atlas";

    // Playfab data names
    public const string PLAYFAB_COMPENSATION = "Compensations";
    /// <summary>
    /// The exact text of each name identifies its data, so spelling and case matter.
    /// </summary>
    public const string PLAYFAB_PURCHASED_IAPS = "PurchasedIAPs";
    public const string PLAYFAB_HIGHEST_VERSION = "HighestVersion";

    // SAVE FORMAT CONSTANTS - these are 4-byte version numbers
    //
    // DO NOT TOUCH THESE #*$!&!&
    //
    public const uint SAVE_FORMAT_2_14_0=0x0200000C;
    /// <summary>
    /// Listed newest first, with values that grow as the format gets newer, from 0x02000001 for
    /// SAVE_FORMAT_2_0_1_to_2_0_2 up to 0x0200000C for SAVE_FORMAT_2_14_0.
    /// </summary>
    public const uint SAVE_FORMAT_2_13_0 = 0x0200000B;
    public const uint SAVE_FORMAT_2_12_0 = 0x0200000A;
    public const uint SAVE_FORMAT_2_11_0 = 0x02000009;
    public const uint SAVE_FORMAT_2_10_0 = 0x02000008;
    public const uint SAVE_FORMAT_2_9_9 = 0x02000007;
    public const uint SAVE_FORMAT_2_4_0 = 0x02000006;
    public const uint SAVE_FORMAT_2_3_0 = 0x02000005;
    public const uint SAVE_FORMAT_2_2_0 = 0x02000004;
    public const uint SAVE_FORMAT_2_1_0 = 0x02000002;    
    public const uint SAVE_FORMAT_2_0_1_to_2_0_2 = 0x02000001;

    public const string BUILD_VERSION_2_0_0 = "2.0.0";
    public const string BUILD_VERSION_1_2_0 = "1.2.0";
    public const string BUILD_VERSION_1_1_9 = "1.1.9";
    public const string BUILD_VERSION_1_1_8 = "1.1.8";
    public const string BUILD_VERSION_1_1_7 = "1.1.7";
    public const string BUILD_VERSION_1_1_6 = "1.1.6";
    public const string BUILD_VERSION_1_1_5 = "1.1.5";
    public const string BUILD_VERSION_1_1_4 = "1.1.4";
    public const string BUILD_VERSION_1_1_3 = "1.1.3";
    public const string BUILD_VERSION_1_1_2 = "1.1.2";
    public const string BUILD_VERSION_1_1_1 = "1.1.1";
    public const string BUILD_VERSION_1_0_5 = "1.0.5";
    public const string BUILD_VERSION_1_0_4 = "1.0.4";
    public const string BUILD_VERSION_1_0_3 = "1.0.3";
    public const string BUILD_VERSION_1_0_2 = "1.0.2";
    public const string BUILD_VERSION_1_0_1 = "1.0.1";
    public const string BUILD_VERSION_1_0_0 = "1.0.0";
    public const string BUILD_VERSION_0_0_53 = "0.0.53";
    public const string BUILD_VERSION_0_0_52 = "0.0.52";
    public const string BUILD_VERSION_0_0_51 = "0.0.51";

    // helper method for old (<1.3) builds where we didn't have access to the 
    // bundleVersion
    public static string GetBuild()
    {
        // Get the assembly version
        AssemblyName assemblyName = Assembly.GetExecutingAssembly().GetName();

        // Checkif assemblyName is NULL
        if (assemblyName == null)
        {
            // With no assembly name the error is only logged and control falls through to the
            // final return, so callers get null and must check for it.
            Logger.Error("NULL assembly name");
        }
        else
        {
            // Returns the executing assembly's version as dotted text rather than the bundle
            // version used by BUILD_VERSION.
            return assemblyName.Version.ToString();
        }

        return null;
    }
}
