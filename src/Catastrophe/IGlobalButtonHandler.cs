namespace Catastrophe
{
    /// <summary>
    /// The game as the handler of the global HUD's buttons (GlobalUI.ButtonHandler).
    /// </summary>
    public interface IGlobalButtonHandler
    {
        void ClickFightBossButton();
        void ClickPurchaseScaleButton(string amount);
        void HitQTButton();
    }
}
