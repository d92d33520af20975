/*
 * Locks a UI element until tutorial criteria are met, rechecking at Start and on dialogue start
 * and dialogue-saved events. Before the core tutorial is complete the element stays locked unless
 * a criterion matches, meaning a listed dialogue ID is completed or the active dialogue's family
 * is listed. Without a lock image the whole GameObject is hidden while locked. With one, the lock
 * image and button icon swap, and the button's interactivity follows.
 */
using Quavarel;
using Quavarel.Managers;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TutorialLock : Quavarel.KoBaseMonoBehaviour, Quavarel.IEventListener
{
    public enum Kind
    {
        UnlockedByID,
        UnlockedDuringFamily,
    }
    [Header("Remember to have this object enabled by default")]
    public string[] criteria;

    [SerializeField] private Kind kind;
    [SerializeField] private GameObject lockImage;
    [SerializeField] private GameObject buttonIcon;
    [SerializeField] private Button button;

    protected override void Awake()
    {
        base.Awake();

        KoEvents.RegisterEventListener("dialogueEntityStarted", this, RefreshState);
        KoEvents.RegisterEventListener("dialogueCompletedAndSaved", this, RefreshState);
    }

    protected override void Start()
    {
        RefreshState();
    }

    /// <summary>
    /// Updates the current lock state to recognize new dialogue/tutorial data 
    /// 
    /// Is a toggle based on whether any part of criteria is still true
    /// If any criteria is met, the lock gets disabled
    /// </summary>
    public void RefreshState()
    {
        if (!gameObject.activeInHierarchy)
        {
            // Coroutines cannot run on an inactive object, so the state is evaluated immediately.
            IEnumerator refresh = DelayRefresh();
            // Stepping the enumerator by hand skips the 0.1 second delay, because the yielded
            // WaitForSeconds is simply discarded.
            while (refresh.MoveNext()) { }
            return;
        }

        StartCoroutine(DelayRefresh());
    }

    protected IEnumerator DelayRefresh()
    {
        // Short delay before the state is evaluated, when running as a coroutine.
        yield return new WaitForSeconds(0.1f);
        bool isLocked = false;
        if (!CatDialogueManager.Get.IsCoreTutorialComplete)
        {
            isLocked = true;

            KoDialogueData activeDialogueData = CatDialogueManager.Get.GetActiveDialogueData();

            for (int i = 0; i < criteria.Length; i++)
            {
                switch (kind)
                {
                    case Kind.UnlockedByID:
                        // Each met criterion clears isLocked through &=, so a single match
                        // unlocks, while an empty criteria array leaves it locked.
                        isLocked &= !CatDialogueManager.Get.IsDialogueCompleted(criteria[i]);
                        break;
                    case Kind.UnlockedDuringFamily:
                        // No active dialogue counts as no match.
                        isLocked &= (activeDialogueData == null || activeDialogueData.family != criteria[i]);
                        break;
                }
            }
        }

        if (!lockImage)
        {
            // Hiding the object means later refreshes take the immediate path above.
            gameObject.SetActive(!isLocked);
        }
        else
        {
            if (button)
            {
                button.interactable = !isLocked;
            }

            lockImage.SetActive(isLocked);
            buttonIcon.SetActive(!isLocked);
        }
    }
}
