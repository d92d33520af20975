namespace Quavarel.UI
{
    /// <summary>
    /// The stock yes/no popup: args 0 title, 1 description, 2 (optional) yes-button text. The
    /// answer is a bool in return slot UIReturnFrom.Yes.
    /// </summary>
    public class PopupSimpleYesNo : KoSimpleYesNoPopup
    {
        public override void OnInitialize(object[] args)
        {
            base.OnInitialize(args);

            string yesText = args.Length >= 3 ? args[2] as string : null;
            if (!string.IsNullOrEmpty(yesText))
            {
                YesText = yesText;
            }
        }
    }
}
