using System.Collections;
using Catastrophe;
using Quavarel.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel
{
    /// <summary>
    /// The arena background: the running quest's art, otherwise the normal (or waiting) art.
    /// Switching fades through black; a failed quest shows the defeat art on the way.
    /// </summary>
    public class BackgroundSwitcher : KoBaseMonoBehaviour
    {
        public Image image;
        [SerializeField] protected Sprite defaultBackground;
        [SerializeField] protected Sprite waitingBackground;
        [SerializeField] protected Sprite defeatBackground;
        [SerializeField] protected float fadeSeconds = 0.5f;

        private static bool sEventTransition;

        public bool IsSwitching { get; private set; }

        /// <summary>
        /// The next switch goes to or from a quest, so it fades instead of cutting.
        /// </summary>
        public static void SetTimeToEvent()
        {
            sEventTransition = true;
        }

        /// <summary>
        /// Switches the background for the current state. toStore opens the shop tab afterwards.
        /// </summary>
        public static void InitializeSwitcher(bool failed = false, bool toStore = false, bool toWaiting = false)
        {
            BackgroundSwitcher switcher = FindObjectOfType<BackgroundSwitcher>();
            if (switcher)
            {
                switcher.StartCoroutine(switcher.Switch(failed, toStore, toWaiting));
            }
        }

        protected IEnumerator Switch(bool failed, bool toStore, bool toWaiting)
        {
            IsSwitching = true;

            QuestInstance quest = KoSingletonManager<PlayerInfo>.Get.currentQuestInstance;
            Sprite target = quest && !string.IsNullOrEmpty(quest.Data.fullBackgroundSprite) ? Resources.Load<Sprite>(quest.Data.fullBackgroundSprite) : null;
            if (target == null)
            {
                target = toWaiting && waitingBackground ? waitingBackground : defaultBackground;
            }

            if (sEventTransition)
            {
                sEventTransition = false;
                if (failed && defeatBackground)
                {
                    image.sprite = defeatBackground;
                    yield return new WaitForSeconds(fadeSeconds);
                }
                yield return Fade(1f, 0f);
                image.sprite = target;
                yield return Fade(0f, 1f);
            }
            else
            {
                image.sprite = target;
            }

            IsSwitching = false;
            if (toStore)
            {
                KoSingletonManager<NavigationMenuManager>.Get.ChangeTabs((int)GlobalUI.MenuTabs.Store);
            }
        }

        IEnumerator Fade(float from, float to)
        {
            for (float t = 0; t < fadeSeconds; t += Time.deltaTime)
            {
                image.color = Color.Lerp(Color.black, Color.white, Mathf.Lerp(from, to, t / fadeSeconds));
                yield return null;
            }
            image.color = Color.Lerp(Color.black, Color.white, to);
        }
    }
}
