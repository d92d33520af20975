using System.Collections.Generic;

namespace Quavarel.Managers
{
    /// <summary>
    /// Holds the player's items (cats, repeatable rewards, ...) and answers filtered queries over
    /// them. The items are saved with their types, so each comes back as what it was.
    /// </summary>
    public class KoInventoryManager : KoSingletonManager<KoInventoryManager>, ISavableSystem
    {
        public const string INVENTORY_LOG_CATEGORY = "Inventory";
        const string SAVE_KEY_ITEMS = "KoInventoryManager:items";

        static readonly global::Newtonsoft.Json.JsonSerializerSettings sSaveSettings = new global::Newtonsoft.Json.JsonSerializerSettings
        {
            TypeNameHandling = global::Newtonsoft.Json.TypeNameHandling.Auto
        };

        protected List<IItem> items = new List<IItem>();

        /// <summary>
        /// Number of items held.
        /// </summary>
        protected int usedSlots;

        public virtual bool AddItem(IItem item)
        {
            if (item == null)
            {
                KoLogger.LogError(INVENTORY_LOG_CATEGORY, "[KoInventoryManager] AddItem: The item is null");
                return false;
            }
            items.Add(item);
            usedSlots = items.Count;
            return true;
        }

        /// <summary>
        /// Removes the item; the reason, when given, is logged.
        /// </summary>
        public virtual bool RemoveItem(IItem item, string reason = null)
        {
            bool removed = items.Remove(item);
            usedSlots = items.Count;
            if (removed && reason != null)
            {
                KoLogger.Log(INVENTORY_LOG_CATEGORY, string.Format("[KoInventoryManager] Removed {0}: {1}", item, reason));
            }
            return removed;
        }

        /// <summary>
        /// The items of type T that pass every restriction, in the order they were added.
        /// </summary>
        public List<T> GetItemsOfType<T>(params IRestriction<IItem>[] restrictions)
        {
            List<T> result = new List<T>();
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i] is T && CanUseItem(items[i], restrictions))
                {
                    result.Add((T)items[i]);
                }
            }
            return result;
        }

        /// <summary>
        /// How many items pass every restriction.
        /// </summary>
        public int GetItemCount(params IRestriction<IItem>[] restrictions)
        {
            int count = 0;
            for (int i = 0; i < items.Count; i++)
            {
                if (CanUseItem(items[i], restrictions))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// True when every restriction passes the item; no restrictions pass everything.
        /// </summary>
        public bool CanUseItem<T>(T item, IRestriction<T>[] restrictions)
        {
            for (int i = 0; restrictions != null && i < restrictions.Length; i++)
            {
                if (!restrictions[i].CanUseItem(item))
                {
                    return false;
                }
            }
            return true;
        }

        public virtual void Save(KoSavingContext context)
        {
            context.SaveString(SAVE_KEY_ITEMS, global::Newtonsoft.Json.JsonConvert.SerializeObject(items, sSaveSettings));
        }

        public virtual void Load(KoLoadingContext context)
        {
            string json = context.LoadString(SAVE_KEY_ITEMS, null);
            items = string.IsNullOrEmpty(json) ? new List<IItem>() : global::Newtonsoft.Json.JsonConvert.DeserializeObject<List<IItem>>(json, sSaveSettings);
            usedSlots = items.Count;
        }
    }
}
