using Quavarel;

namespace Catastrophe.Serialization
{
    /// <summary>
    /// The game's serialization helper. Saves written before save format numbers existed are
    /// identified by the game version that wrote them (their load methods are tagged "1.1.1" to
    /// "2.0.0"), so a save without a format number is read by its game version; only a save that
    /// carries neither falls back to fallbackSaveVersionFormat.
    /// </summary>
    public class CatSerializationHelper : KoSerializationHelper
    {
        public CatSerializationHelper(object target) : base(target)
        {
        }

        public override Version GetVersionFromLoadContext(KoLoadingContext context)
        {
            if (context.saveFormatVersion == null && context.savedWithVersion.AsUInt != 0)
            {
                return context.savedWithVersion;
            }
            return base.GetVersionFromLoadContext(context);
        }
    }
}
