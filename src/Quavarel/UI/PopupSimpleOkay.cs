using UnityEngine;
using UnityEngine.UI;

namespace Quavarel.UI
{
    /// <summary>
    /// The stock message popup: args 0 title, 1 description, 2 button text; a text that is not
    /// given as a string keeps the prefab's own. Its button animates it closed.
    /// </summary>
    public class PopupSimpleOkay : UIPopupBase
    {
        [SerializeField]
        protected Text titleLabel;
        [SerializeField]
        protected Text descriptionLabel;
        [SerializeField]
        protected Text buttonLabel;

        public override void OnInitialize(object[] args)
        {
            base.OnInitialize(args);

            SetText(titleLabel, args, 0);
            SetText(descriptionLabel, args, 1);
            SetText(buttonLabel, args, 2);
        }

        private static void SetText(Text label, object[] args, int index)
        {
            string text = args.Length > index ? args[index] as string : null;
            if (label && text != null)
            {
                label.text = text;
            }
        }
    }
}
