/*
 * Forwards container operations to a UIPopulator for one fixed panel index. This lets a single
 * populator present each panel as its own IWidgetContainerUI, with the stored index passed along
 * on every call.
 */
namespace Catastrophe
{
    /// <summary>
    /// Redirects container level operations to existing object lists
    /// </summary>
    public class WidgetContainerRedirect : IWidgetContainerUI
    {
        private UIPopulator mPopulator;
        private int mPanelIndex;

        public WidgetContainerRedirect(UIPopulator populator, int panelIndex)
        {
            mPopulator = populator;
            mPanelIndex = panelIndex;
        }

        public void Reformat()
        {
            mPopulator.Reformat(mPanelIndex);
        }

        public void Remove(IWidgetUI widgetToRemove)
        {
            mPopulator.Remove(mPanelIndex, widgetToRemove);
        }

        public void RemoveAll()
        {
            mPopulator.RemoveAll(mPanelIndex);
        }
    }
}
