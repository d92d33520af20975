/*
 * Drives the loading screen: enabling it switches the game phase to LoadingScreen, and disabling
 * it switches to Arena. While enabled it spins a cog each frame. Once static variables and
 * localization have loaded, it sets one random hint per enabling. Show toggles the listed
 * GameObjects.
 */
using Quavarel.Core;
using Quavarel.Managers;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TransitionCanvas : MonoBehaviour
{
    public List<GameObject> activeGOs;
    public GameObject cog;
    public Text randomHintText;

    private bool mTextSet;

    private void OnEnable()
    {
        // Reset so that each enabling picks a new hint.
        mTextSet = false;
        Catastrophe.GamePhases.Get.ClearAndPush(Catastrophe.GamePhase.LoadingScreen, true);
    }

    private void OnDisable()
    {
        Debug.LogFormat("FRAME: <b>{0}</b> cog screen OnDisable", Time.frameCount);
        Catastrophe.GamePhases.Get.ClearAndPush(Catastrophe.GamePhase.Arena, true);
    }

    private void Update()
    {
        if(cog != null)
        {
            // The angle comes from time since level load, turning -30 degrees about z per second.
            cog.transform.rotation = Quaternion.Euler(0, 0, Time.timeSinceLevelLoad * -30f);
        }

        // setting text is less important than rotating cog, so we do
        // it as a lazy setting after all needed assets are loaded, instead
        // of waiting on content load
        if (mTextSet == false && randomHintText != null && KoSingletonManager<StaticVariables>.GetAsIs != null && KoSingletonManager<KoLocalizationManager>.GetAsIs != null)
        {
            if (KoSingletonManager<StaticVariables>.GetAsIs.GetLoadResponse().loadComplete)
            {
                if (KoSingletonManager<KoLocalizationManager>.GetAsIs.GetLoadResponse().loadComplete)
                {
                    List<string> locIDs = null;
                    // The hint list is chosen by whether the current language is English.
                    if (((CatLocalizationManager)KoSingletonManager<KoLocalizationManager>.GetAsIs).IsEnglish)
                    {
                        locIDs = KoSingletonManager<StaticVariables>.Get.GetList<string>("randomHintLocsEnglish");
                    }
                    else
                    {
                        locIDs = KoSingletonManager<StaticVariables>.Get.GetList<string>("randomHintLocsNonEnglish");
                    }
                    // Range(0, 1000) gives 0 to 999, and the modulo maps it to a list index; e.g.
                    // three hints and a roll of 758 give index 2.
                    int which = UnityEngine.Random.Range(0, 1000) % locIDs.Count;
                    randomHintText.text = CatLocalizationManager.Get.Translate(locIDs[which]);
                    mTextSet = true;
                }
            }
        }
    }

    public void Show(bool show)
    {
        Debug.LogFormat("FRAME: <b>{0}</b> cog screen = {1}", Time.frameCount, show);
        for (int i = 0; i < activeGOs.Count; i++)
        {
            activeGOs[i].SetActive(show);
        }
    }
}
