using System.Collections.Generic;
using Quavarel;

namespace Catastrophe
{
    /// <summary>
    /// A caged reward shown in the arena; every shown cage goes away when a quest starts.
    /// </summary>
    public class RewardCage : KoBaseMonoBehaviour
    {
        private static readonly List<RewardCage> sShown = new List<RewardCage>();

        void OnEnable()
        {
            sShown.Add(this);
        }

        void OnDisable()
        {
            sShown.Remove(this);
        }

        public static void Dismiss()
        {
            foreach (RewardCage cage in sShown.ToArray())
            {
                cage.gameObject.SetActive(false);
            }
        }
    }
}
