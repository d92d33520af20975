/*
 * Plays a button sound whenever the Toggle on the same object changes, by dispatching a
 * BUTTON_AUDIO event with the object and the on or off sound set in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;
using Quavarel;

[RequireComponent(typeof(Toggle))]
public class ToggleAudio : MonoBehaviour
{
    #region Ctors
    public ToggleAudio()
    {

    }
    #endregion
    #region Properties
    public CatAudioManager.ButtonSound OnSound
    {
        get { return onSound; }
        set { onSound = value; }
    }
    public CatAudioManager.ButtonSound OffSound
    {
        get { return offSound; }
        set { offSound = value; }
    }
    #endregion
    #region Protected/Private Methods
    private void Start()
    {
        Toggle toggle = gameObject.GetComponent<Toggle>();

        // RequireComponent normally guarantees the Toggle; without one no listener is added and
        // the component stays silent.
        if (toggle != null)
        {
            toggle.onValueChanged.AddListener(PlaySound);
        }
    }
    private void PlaySound(bool on)
    {
        // on is the toggle's new state, so switching on sends OnSound and switching off sends
        // OffSound.
        if (on)
        {
            KoEvents.DispatchEvent("BUTTON_AUDIO", gameObject, OnSound);
        }
        else
        {
            KoEvents.DispatchEvent("BUTTON_AUDIO", gameObject, OffSound);
        }
    }
    #endregion
    #region Protected/Private Data
    [SerializeField]
    private CatAudioManager.ButtonSound onSound;
    [SerializeField]
    private CatAudioManager.ButtonSound offSound;
    #endregion
}
