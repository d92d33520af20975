using Quavarel;
using UnityEngine;

namespace Catastrophe
{
    /// <summary>
    /// An enemy in the arena: stands at its actor position and plays its death before it goes.
    /// </summary>
    public class DogUI : KoBaseMonoBehaviour, IDogUI
    {
        [SerializeField]
        private string deathAnimation = "Death";
        [SerializeField]
        private float deathSeconds = 0.5f;
        [SerializeField]
        private float moveSeconds = 0.3f;
        [SerializeField]
        private GameObject modIndicator;

        private bool mInArena;

        public ActorPosition ActorPos { get; set; }

        public void Init(bool hasNoMods)
        {
            mInArena = true;
            if (modIndicator)
            {
                modIndicator.SetActive(!hasNoMods);
            }
        }

        /// <summary>Moves under the position's object, gliding there when animate is set.</summary>
        public void SetActorPosition(ActorPosition actorPos, bool animate)
        {
            ActorPos = actorPos;
            Transform target = CatPosLookup.GetObj(actorPos);
            if (target == null)
            {
                KoLogger.LogWarning("UI", string.Format("No actor position {0} for {1}", actorPos, name));
                return;
            }
            transform.SetParent(target, true);
            GOTweaker.ClearAllTweaks(gameObject, false);
            if (animate)
            {
                GOTweaker.Move(gameObject, transform.localPosition, Vector3.zero, moveSeconds, true, true, GOTweaker.MoveStyle.AccAndDec, "dogMove", 0);
            }
            else
            {
                transform.localPosition = Vector3.zero;
            }
        }

        /// <summary>Plays the death animation, then leaves (once; a group keeps its dead enemies' UIs until the next wave).</summary>
        public void DespawnDeath()
        {
            if (!mInArena)
            {
                return;
            }
            mInArena = false;
            SpineTools.TriggerAnim(gameObject, deathAnimation, false, null, null, false);
            GOTweaker.DestroyInSeconds(gameObject, deathSeconds);
        }

        /// <summary>Leaves the arena at once (nothing happens after DespawnDeath).</summary>
        public void RemoveFromContainer()
        {
            if (mInArena)
            {
                mInArena = false;
                GOTweaker.ForgetAbout(gameObject);
                Destroy(gameObject);
            }
        }
    }
}
