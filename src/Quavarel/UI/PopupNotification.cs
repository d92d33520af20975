/*
 * Notification popup that shows a title and a description passed as the first two arguments. When
 * a third and fourth argument are given, it loads the sprite with that atlas and sprite ID into a
 * title image and also shows a star image. It pushes the Popup game phase while enabled and pops
 * it when disabled.
 */
using Catastrophe;
using Quavarel.Core;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel.UI
{
    public class PopupNotification : UIPopupBase
    {
        [SerializeField]
        private Text title;

        [SerializeField]
        private Text desc;

        [SerializeField]
        private Image titleImage;

        [SerializeField]
        private Image starImage;

        public override void OnInitialize(params object[] args)
        {
            base.OnInitialize(args);

            if (args != null && args.Length >= 2)
            {
                title.text = (string)args[0];

                desc.text = (string)args[1];

                if ( args.Length >= 4 )
                {
                    Sprite sprite = KoAssetLoader.LoadSpriteFromAtlas((string)args[2], (string)args[3]);

                    // The images keep their prefab state unless both references are set and the
                    // sprite loaded.
                    if ( titleImage != null && starImage != null && sprite != null )
                    {
                        titleImage.sprite = sprite;

                        titleImage.gameObject.SetActive(true);

                        starImage.gameObject.SetActive(true);
                    }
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
