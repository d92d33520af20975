/*
 * A yes/no popup that fills its title, description and optional icon from positional arguments. It
 * reports the user's choice as a single bool in the popup's return values, which callers read back
 * through GetReturnValue. The back button answers yes, answers no or does nothing, depending on
 * endAction.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel.UI
{
    public class KoSimpleYesNoPopup : UIPopupBase
    {
        [SerializeField]
        protected Text titleLabel;
        [SerializeField]
        protected Text descriptionLabel;
        [SerializeField]
        protected Text yesLabel;
        [SerializeField]
        protected Text noLabel;
        [SerializeField]
        protected Image icon;

        public EndAction endAction = EndAction.DoNothing;

        public string YesText { get { return yesLabel ? yesLabel.text : string.Empty; } set { yesLabel.text = value; } }
        public string NoText { get { return noLabel ? noLabel.text : string.Empty; } set { noLabel.text = value; } }

        /// <summary>
        /// Arguments are read by position: 0 is the title, 1 the description and 2 the icon sprite.
        /// Missing entries keep the empty defaults, while an entry of the wrong type becomes null
        /// through the as-cast.
        /// </summary>
        public override void OnInitialize(object[] args)
        {
            string title = string.Empty;
            string description = string.Empty;
            Sprite titleIcon = null;

            // Runs first so the popup base can set up its default fall-in and fall-out animations.
            base.OnInitialize(args);

            if (args.Length >= 1)
            {
                title = args[0] as string;
            }
            if (args.Length >= 2)
            {
                description = args[1] as string;
            }
            if (args.Length >= 3)
            {
                titleIcon = args[2] as Sprite;
            }

            if (titleLabel)
            {
                titleLabel.text = title;
            }

            if (descriptionLabel)
            {
                descriptionLabel.text = description;
            }

            if (icon)
            {
                // Without a sprite the icon object is hidden, rather than showing whatever sprite
                // the prefab carries.
                if (titleIcon)
                {
                    icon.sprite = titleIcon;
                    icon.gameObject.SetActive(true);
                }
                else
                {
                    icon.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// The answer is stored before closing because the returnValues setter ignores writes once
        /// IsClosedOrClosing is set, so the reverse order would lose the result.
        /// </summary>
        public virtual void CloseWithResult(bool result)
        {
            returnValues = new System.Collections.Generic.List<object> { result };

            Close();
        }

        public virtual void AnimateAndCloseWithResult(bool result)
        {
            returnValues = new System.Collections.Generic.List<object> { result };

            AnimateAndClose();
        }

        /// <summary>
        /// DoNothing matches no case, so with it the back button leaves the popup open.
        /// </summary>
        protected override void OnBackButtonPressed()
        {
            switch (endAction)
            {
                case EndAction.ClickYes:
                    AnimateAndCloseWithResult(true);
                    break;
                case EndAction.ClickNo:
                    AnimateAndCloseWithResult(false);
                    break;
            }
        }

        public enum EndAction
        {
            ClickYes,
            ClickNo,
            DoNothing
        }
    }
}
