using System.Collections.Generic;
using Quavarel.Managers;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One round marker of a quest: its number, and whether it is done, being played or out of reach.
/// </summary>
public class QuestRoundInfo : MonoBehaviour
{
    [SerializeField] protected Text roundLabel;
    [SerializeField] protected GameObject completedRoot;
    [SerializeField] protected GameObject currentRoot;
    [SerializeField] protected GameObject lockedRoot;

    /// <summary>
    /// round is 0-based and shown 1-based.
    /// </summary>
    public void Initialize(int round, bool completed, bool current, bool available)
    {
        if (roundLabel)
        {
            roundLabel.text = KoLocalizationManager.Get.Translate("quest_round", new Dictionary<string, string> { { "round", (round + 1).ToString() } });
        }
        if (completedRoot)
        {
            completedRoot.SetActive(completed);
        }
        if (currentRoot)
        {
            currentRoot.SetActive(current && available);
        }
        if (lockedRoot)
        {
            lockedRoot.SetActive(!available);
        }
    }
}
