/*
 * Sums or ORs the answers of the managers it was given. A manager that is null or destroyed fails
 * Unity's bool test, so it adds zero or is passed over rather than throwing.
 */
namespace Quavarel.UI
{
    /// <summary>
    /// Answers questions about several UI managers at once (GlobalUI.AllUI).
    /// </summary>
    public class UIManagerGroup
    {
        private readonly UIManager[] mManagers;

        public UIManagerGroup(params UIManager[] managers)
        {
            mManagers = managers;
        }

        public int AnimationCount
        {
            get
            {
                int count = 0;
                foreach (UIManager manager in mManagers)
                {
                    count += manager ? manager.AnimationCount : 0;
                }
                return count;
            }
        }

        public bool IsCategorySpawned(string category)
        {
            // Stops at the first manager that reports the category; an empty array gives false.
            return System.Array.Exists(mManagers, m => m && m.IsCategorySpawned(category));
        }

        public int GetBlockingEntityCount()
        {
            int count = 0;
            foreach (UIManager manager in mManagers)
            {
                // A total above zero means at least one blocking entity is up in some manager.
                count += manager ? manager.GetBlockingEntityCount() : 0;
            }
            return count;
        }
    }
}
