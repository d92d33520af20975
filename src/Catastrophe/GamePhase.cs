namespace Catastrophe
{
    /// <summary>
    /// Phases kept on the GamePhases stack. The ui_tab_ names are also the navigation tabs'
    /// prototype ids, which NavigationMenuManager parses into phases.
    /// </summary>
    public enum GamePhase
    {
        Invalid = 0,
        LoadingScreen,
        Arena,
        Popup,
        WelcomeBack,
        WatchingAd,
        CatCard,
        MergePopup,
        SelectingCrate,
        SummoningCat,

        // catabase views
        Normal,
        Stars,
        Rarity,
        Type,
        Faction,
        Merge,
        Unowned,
        InBattle,

        // navigation tabs
        ui_tab_catabase,
        ui_tab_quests,
        ui_tab_summon,
        ui_tab_shop,
        ui_tab_video_ads,
    }
}
