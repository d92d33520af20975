using Catastrophe;
using Quavarel.Managers;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel
{
    /// <summary>
    /// The settings: music, sound, cat animation and crit number toggles kept in the player's
    /// settings, and the build shown.
    /// </summary>
    public class SettingsPopup : UIPopupBase
    {
        [SerializeField] protected Toggle musicToggle;
        [SerializeField] protected Toggle sfxToggle;
        [SerializeField] protected Toggle animToggle;
        [SerializeField] protected Toggle critToggle;
        [SerializeField] protected Text buildLabel;

        /// <summary>
        /// Short name of this build, "NEW " and the version (saves record which builds they
        /// were played on).
        /// </summary>
        public static string GetShortSymbolStr()
        {
            return "NEW " + BuildConstants.BUILD_VERSION;
        }

        public override void OnInitialize(object[] args)
        {
            base.OnInitialize(args);
            Settings settings = PlayerInfo.Get.settings;
            musicToggle.isOn = settings.musicToggle;
            sfxToggle.isOn = settings.sfxToggle;
            animToggle.isOn = settings.animToggle;
            critToggle.isOn = settings.critToggle;
            buildLabel.text = GetShortSymbolStr();
        }

        public void ToggleMusic(bool on)
        {
            PlayerInfo.Get.settings.musicToggle = on;
            KoSingletonManager<CatBaseAudioManager>.Get.setMusicState(on);
        }

        public void ToggleSFX(bool on)
        {
            PlayerInfo.Get.settings.sfxToggle = on;
            KoSingletonManager<CatBaseAudioManager>.Get.setSFXState(on);
        }

        public void ToggleAnims(bool on)
        {
            PlayerInfo.Get.settings.animToggle = on;
            KoEvents.DispatchEvent(MainGame.TOGGLE_ANIMS, on);
        }

        public void ToggleCrits(bool on)
        {
            PlayerInfo.Get.settings.critToggle = on;
            KoEvents.DispatchEvent(MainGame.TOGGLE_CRITS, on);
        }

        /// <summary>Opens the credits, support or user name popup over the settings.</summary>
        public void OpenPopup(string prototypeID)
        {
            GlobalUI.Get.FullscreenUI.Spawn(prototypeID);
        }

        private void OnEnable()
        {
            GamePhases.Get.Push(GamePhase.Popup, true);
        }

        private void OnDisable()
        {
            GamePhases.Get.Pop(true);
        }
    }
}
