namespace Quavarel
{
    /// <summary>
    /// Build information shown in the settings.
    /// </summary>
    public static class SettingsPopup
    {
        /// <summary>
        /// Short name of this build, "NEW " and the version (saves record which builds they
        /// were played on).
        /// </summary>
        public static string GetShortSymbolStr()
        {
            return "NEW " + BuildConstants.BUILD_VERSION;
        }
    }
}
