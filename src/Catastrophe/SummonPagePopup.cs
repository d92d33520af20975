namespace Catastrophe
{
    /// <summary>
    /// The summon screen opened as a popup over other screens (e.g. from a free box offer), on the
    /// box it was given. Unlike the summon tab it is shown as soon as it opens.
    /// </summary>
    public class SummonPagePopup : TabSummon
    {
        public override void OnInitialize(object[] args)
        {
            base.OnInitialize(args);
            ShowCanvasGroup();
        }
    }
}
