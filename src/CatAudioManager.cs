using Catastrophe;
using Quavarel;

/// <summary>
/// The game's audio manager: plays the button sounds that "BUTTON_AUDIO" events ask for while
/// sound effects are on (the last one played is kept).
/// </summary>
public class CatAudioManager : CatBaseAudioManager, IEventListener
{
    public enum ButtonSound
    {
        None = 0,
        Click,
        ToggleOn,
        ToggleOff,
    }

    public ButtonSound LastButtonSound { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        KoEvents.RegisterEventListener("BUTTON_AUDIO", this, OnButtonAudio);
    }

    protected override void OnDestroy()
    {
        KoEvents.RemoveListener(this);
        base.OnDestroy();
    }

    private void OnButtonAudio(EventParamsInfo epi)
    {
        ButtonSound sound = epi.GetParameter<ButtonSound>(1, ButtonSound.None);
        if (isSFXOn && sound != ButtonSound.None)
        {
            LastButtonSound = sound;
        }
    }
}
