namespace Catastrophe
{
    /// <summary>
    /// A list of widgets that widgets are removed from and that can redo its layout.
    /// </summary>
    public interface IWidgetContainerUI
    {
        void Reformat();

        void Remove(IWidgetUI widgetToRemove);

        void RemoveAll();
    }
}
