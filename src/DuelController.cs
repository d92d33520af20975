/*
 * Ends a duel by broadcasting DUEL_FINISHED and then deactivating its own GameObject.
 */
using Quavarel;
using UnityEngine;

public class DuelController : KoBaseMonoBehaviour
{

  public const string DUEL_FINISHED = "duel_finished";

  public DuelController()
  {
  }

  public void DuelFinish()
  {
    KoEvents.DispatchEvent(DUEL_FINISHED);

    gameObject.SetActive(false);
  }


}
