/*
 * Builds and maintains one shop category panel: SetData stores the category and the shop manager,
 * sets up the header, then calls Refresh. Refresh runs in three passes. It shows or hides the
 * entries it already made, creates entries for newly available item IDs inside lazily built rows,
 * and then reorders each row so purchased items sit after unpurchased ones. Rows and entries
 * persist between calls, and createdEntries ensures that each item ID is instantiated at most
 * once. The whole panel is hidden when no entry is available.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Quavarel;
using Quavarel.Managers;

namespace Catastrophe
{
    public class ShopCategoryEntry : KoBaseMonoBehaviour
    {
        [Header("Header")]
        [SerializeField] protected Text titleLabel;
        [SerializeField] protected GameObject headerRoot;

        [Header("General")]
        [SerializeField] protected GameObject rowPrefab;
        [SerializeField] protected Transform rowContainer;

        /// <summary>
        /// Indexed by ShopItemData.row; entry i is the row object for row number i.
        /// </summary>
        private List<ShopRowEntry> rows = new List<ShopRowEntry>();
        private List<ShopItemEntry> entries = new List<ShopItemEntry>();

        private IShopManager manager;

        public ShopCategoryData categoryData { get; private set; }

        /// <summary>
        /// IDs of items already instantiated, so repeated Refresh calls never create a second entry
        /// for the same item.
        /// </summary>
        private HashSet<string> createdEntries = new HashSet<string>();

        public List<ShopItemEntry> Entries => entries;

        public void SetData(IShopManager shop, ShopCategoryData categoryData)
        {
            this.categoryData = categoryData;
            this.manager = shop;

            if (titleLabel)
            {
                titleLabel.text = KoLocalizationManager.Get.Translate(categoryData.titleLocalizationID);
            }

            if (headerRoot)
            {
                // The header shows only when a title ID is set; with an empty ID the label is
                // still written but hidden.
                headerRoot.SetActive(!string.IsNullOrEmpty(categoryData.titleLocalizationID));
            }

            Refresh();
        }

        public void Refresh()
        {
            bool foundAnyVisibleEntry = false;

            // Handle the presentation update to existing entries
            for (int i = 0; i < entries.Count; i++)
            {
                ShopItemEntry entry = entries[i];

                if (entry)
                {
                    // An entry made earlier can later become unavailable and be hidden; it is not
                    // destroyed, so it can be shown again on a later Refresh.
                    bool active = entry.Data.CalculateAvailability();

                    if (entry.gameObject.activeSelf != active)
                    {
                        entry.gameObject.SetActive(active);
                    }

                    // OR-accumulates so that a single available entry keeps the category visible.
                    foundAnyVisibleEntry |= active;
                }
            }

            // Create new items
            foreach (var itemId in categoryData.shopItemIDs)
            {
                ShopItemData itemData = CatPurchaseManager.Get.GetShopItemData(itemId);

                // An item is created only when it resolves to data, is not yet created and is
                // currently available; unavailable items are retried on each Refresh.
                if (itemData != null && 
                    !createdEntries.Contains(itemData.id) && 
                    itemData.CalculateAvailability())
                {
                    // Rows are built up to the item's row number. For example, with no rows yet
                    // and item.row 2, rows 0, 1 and 2 are created, so rows[itemData.row] below is
                    // valid.
                    while (rows.Count <= itemData.row)
                    {
                        GameObject rowObject = GameObject.Instantiate(rowPrefab);
                        rowObject.transform.SetParent(rowContainer, false);
                        rowObject.SetActive(true);
                        rows.Add(rowObject.GetComponent<ShopRowEntry>());
                    }

                    GameObject prefab = Resources.Load<GameObject>(itemData.prefabID);
                    GameObject gameObject = Instantiate(prefab);
                    gameObject.transform.SetParent(rows[itemData.row].container, false);

                    ShopItemEntry entry = gameObject.GetComponent<ShopItemEntry>();
                    if (entry)
                    {
                        entry.Initialize(manager, itemData);

                        entries.Add(entry);
                        createdEntries.Add(itemData.id);

                        // Newly created entries passed the availability check above, so they count
                        // as visible.
                        foundAnyVisibleEntry = true;
                    }
                }
            }

            // reorganize the sort ordering on content within a shop row.
            for (int i = 0; i < rows.Count; i++)
            {
                ShopRowEntry row = rows[i];

                List<GameObject> purchasedItems = new List<GameObject>();

                // Re-sort row contents
                for (int j = 0, childCount = row.container.transform.childCount; j < childCount; j++)
                {
                    GameObject entryObject = row.container.transform.GetChild(j).gameObject;

                    ShopItemEntry itemEntry = entryObject.GetComponent<ShopItemEntry>();
                    bool isPurchased = itemEntry.Data.PurchaseItem != null && CatPurchaseManager.Get.GetPurchasedItemIDs().Contains(itemEntry.Data.PurchaseItem.ID);

                    if (isPurchased)
                    {
                        purchasedItems.Add(entryObject);
                    }
                }

                // An empty row also counts as all purchased, because 0 equals 0, and it is moved
                // to the end.
                row.allPurchased = (purchasedItems.Count == row.container.transform.childCount);

                // A fully purchased row moves to the end of rowContainer. Otherwise each purchased
                // item moves to the end of its row in turn. For example, children A (purchased), B
                // and C (purchased) end as B, A, C, which keeps the relative order within each
                // group.
                if (row.allPurchased)
                {
                    row.transform.SetAsLastSibling();
                }
                else
                {
                    for (int j = 0; j < purchasedItems.Count; j++)
                        purchasedItems[j].transform.SetAsLastSibling();
                }

                // reorganining first so the sibling indices will match the desired order
                // then set the index of the entries on the row after to save finding them.
                if (row is ShopScrollRowEntry)
                {
                    // Pip indices are assigned after reordering, so index j matches the entry's
                    // displayed position.
                    for (int j = 0, childCount = row.container.transform.childCount; j < childCount; j++)
                    {
                        GameObject entryObject = row.container.transform.GetChild(j).gameObject;
                        ShopItemEntry itemEntry = entryObject.GetComponent<ShopItemEntry>();

                        itemEntry.SetPipIndex(j);
                    }
                }

                row.ContstructRow(this);
            }

            // The category is active only if at least one existing or new entry is available.
            gameObject.SetActive(foundAnyVisibleEntry);
        }
    }
}
