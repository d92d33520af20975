using Quavarel.UI;

namespace Quavarel
{
    /// <summary>
    /// When a UIManager may carry out a SpawnWhenReady request: once no entity of entityType is
    /// spawned and no UI animation is running. Waiting requests go in priority order (higher
    /// first, then first come).
    /// </summary>
    public class SpawnCriteria
    {
        public UIEntityType entityType;
        public int priority;

        /// <summary>Waits until no popup is open. Each get is a new instance.</summary>
        public static SpawnCriteria OnlyPopupEntity { get { return new SpawnCriteria { entityType = UIEntityType.Popup }; } }

        /// <summary>Waits until no panel is open. Each get is a new instance.</summary>
        public static SpawnCriteria OnlyPanelEntity { get { return new SpawnCriteria { entityType = UIEntityType.Panel }; } }

        public bool IsMet(IUIManager manager)
        {
            return manager.AnimationCount == 0 && manager.GetSpawnedEntityCount(entityType) == 0;
        }
    }
}
