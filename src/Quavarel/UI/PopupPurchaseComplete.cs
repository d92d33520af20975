/*
 * Purchase result popup that takes a description, a Sprite for its title image, and an optional
 * third string for the title. It holds the Popup game phase while enabled.
 */
using Catastrophe;
using Quavarel.Core;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel.UI
{
    public class PopupPurchaseComplete : UIPopupBase
    {
        [SerializeField]
        private Image titleImage;

        [SerializeField]
        private Text title;

        [SerializeField]
        private Text desc;

        public override void OnInitialize(params object[] args)
        {
            base.OnInitialize(args);

            if (args != null && args.Length >= 2)
            {
                this.desc.text = (string)args[0];

                this.titleImage.gameObject.SetActive(true);

                // args[1] must be a Sprite or null, or the cast throws.
                this.titleImage.sprite = (Sprite)args[1];

                // The title is set only when the reference exists in Unity's object-to-bool sense
                // and a third argument is passed. Otherwise it keeps its prefab text.
                if ( !!this.title && args.Length >= 3 )
                {
                    this.title.text = (string)args[2];
                }
            }
        }

        private void OnEnable()
        {
            PureSingletonNoUpdate<GamePhases>.Get.Push(GamePhase.Popup, true);
        }

        private void OnDisable()
        {
            PureSingletonNoUpdate<GamePhases>.Get.Pop(true);
        }
    }
}
