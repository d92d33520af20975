using System.Collections.Generic;
using System.Linq;
using Quavarel;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
    /// <summary>
    /// Builds the main screen for MainGame (it sits beside MainGameBehaviour). Panels are widget
    /// lists; panel CAT_LIST holds, in slot order, a CatUI card per cat and a slot entry (with an
    /// ICatSlotUI) per empty slot. Enemies and effects are made from CatPrefabLoader prefabs at
    /// CatPosLookup positions.
    /// </summary>
    public class UIPopulator : KoBaseMonoBehaviour, IUIPopulator
    {
        public const int CAT_LIST = 0;

        /// <summary>Counts the waves; spawned enemies are named after it.</summary>
        public static int mEnemyIDOverride;

        [SerializeField]
        private Transform[] panels;
        [SerializeField]
        private GameObject catCardPrefab;
        [SerializeField]
        private GameObject catSlotPrefab;
        [SerializeField]
        private ScrollRect catListScrollRect;
        [SerializeField]
        private int catListVisibleEntries = 4;
        [SerializeField]
        private Transform arenaRoot;
        [SerializeField]
        private Transform accomplishmentRoot;
        [SerializeField]
        private TapPanel tapPanel;

        #region Cat list
        public ICatUI AddCat(ActorID actorID, int slotIndex, bool needsPlatform, bool startDead)
        {
            CatUI card = AddToCatList(catCardPrefab, slotIndex, "Cat").GetComponent<CatUI>();
            card.SetActorID(actorID);
            card.StartDead(startDead);
            return card;
        }

        public ICatSlotUI AddCatSlot(int slotIndex)
        {
            return AddToCatList(catSlotPrefab, slotIndex, "Slot").GetComponent<ICatSlotUI>();
        }

        public ICatSlotUI InsertCatSlot(int slotIndex)
        {
            return AddCatSlot(slotIndex);
        }

        /// <summary>An entry named after its slot (Cat1, Slot2, ...) so each one has its own path.</summary>
        private GameObject AddToCatList(GameObject prefab, int index, string kind)
        {
            GameObject entry = Instantiate(prefab, panels[CAT_LIST], false);
            if (index >= 0)
            {
                entry.name = kind + (index + 1);
                entry.transform.SetSiblingIndex(index);
            }
            IWidgetUI widget = entry.GetComponent<IWidgetUI>();
            if (widget != null)
            {
                widget.SetWidgetContainer(new WidgetContainerRedirect(this, CAT_LIST));
            }
            return entry;
        }

        public List<ICatUI> GetCatUIProxies()
        {
            return Entries<ICatUI>(CAT_LIST);
        }

        public List<ICatSlotUI> GetCatSlotUIProxies()
        {
            return Entries<ICatSlotUI>(CAT_LIST);
        }

        private List<T> Entries<T>(int panel) where T : class
        {
            return panels[panel].Cast<Transform>().Select(t => t.GetComponent<T>()).Where(e => e != null).ToList();
        }

        public void ClearActors()
        {
            RemoveAll(CAT_LIST);
        }
        #endregion

        #region Widget containers
        /// <summary>Lays the panel out again after entries came or went.</summary>
        public void Reformat(int panel)
        {
            LayoutRebuilder.MarkLayoutForRebuild((RectTransform)panels[panel]);
        }

        public void Remove(int panel, IWidgetUI widget)
        {
            Component entry = widget as Component;
            if (entry && entry.transform.parent == panels[panel])
            {
                entry.transform.SetParent(null, false);
                Destroy(entry.gameObject);
                Reformat(panel);
            }
        }

        public void RemoveAll(int panel)
        {
            foreach (Transform entry in panels[panel].Cast<Transform>().ToList())
            {
                entry.SetParent(null, false);
                Destroy(entry.gameObject);
            }
            Reformat(panel);
        }
        #endregion

        #region Cat list scrolling
        /// <summary>How far down the list can scroll, in entries.</summary>
        private int MaxTopEntry
        {
            get { return Mathf.Max(0, panels[CAT_LIST].Cast<Transform>().Count(t => t.gameObject.activeSelf) - catListVisibleEntries); }
        }

        public float GetCatListViewPos()
        {
            return (1f - catListScrollRect.verticalNormalizedPosition) * MaxTopEntry;
        }

        public void SetCatListViewPos(float topEntry)
        {
            int max = MaxTopEntry;
            catListScrollRect.verticalNormalizedPosition = max > 0 ? 1f - Mathf.Clamp(topEntry, 0f, max) / max : 1f;
        }

        /// <summary>Keeps the entries that were in view in view after the list grew.</summary>
        public void FixCatListScrollPosAfterNewEntries(int newEntries, float previousTopEntry)
        {
            SetCatListViewPos(previousTopEntry);
        }
        #endregion

        #region Arena
        public IDogUI AddDog(ActorID resourceID, bool hasNoMods, bool revived, float size, List<ActorID> group)
        {
            GameObject go = Instantiate(CatPrefabLoader.Get.LoadPrefabDirect(resourceID.ToString()), arenaRoot, false);
            go.name = string.Format("{0}_{1}_{2}", resourceID, mEnemyIDOverride, group.IndexOf(resourceID));
            go.transform.localScale *= size;
            DogUI dog = go.GetComponent<DogUI>();
            if (!dog)
            {
                dog = go.AddComponent<DogUI>();
            }
            dog.Init(hasNoMods);
            if (revived)
            {
                CreateAndForgetRedirect(PrefabID.SpawnFX, ActorPosition.DogPos1_1, 2f, false, "Effects", 0);
            }
            return dog;
        }

        public void CreateAndForgetRedirect(PrefabID prefab, ActorPosition position, float lifetime, bool parented, string layerName, int layerOrder)
        {
            GameObject go = Create(prefab, position, parented, layerName, layerOrder);
            if (go)
            {
                GOTweaker.DestroyInSeconds(go, lifetime);
            }
        }

        /// <summary>
        /// Shows a collectable with its amount (in a Text of the prefab, if any); when its lifetime is
        /// over it is collected and credits the amount (diamonds hard, pumpkins event, coins soft).
        /// </summary>
        public void CreateCurrencyObjectAndForget(PrefabID prefab, double amount, ActorPosition position, float lifetime, bool parented, string layerName)
        {
            GameObject go = Create(prefab, position, parented, layerName, 0);
            if (go)
            {
                Text label = go.GetComponentInChildren<Text>();
                if (label)
                {
                    string number, scale;
                    MathTools.CreateFriendlyNumString(amount, out number, out scale);
                    label.text = number + scale;
                }
                CurrencyType currency = prefab == PrefabID.CollectableDiamond ? CurrencyType.Hard : prefab == PrefabID.CollectablePumpkin ? CurrencyType.Event : CurrencyType.Soft;
                GOTweaker.PerformActionInSeconds(go, lifetime, 0, g => PlayerInfo.Get.AddCurrency(currency, amount));
                GOTweaker.DestroyInSeconds(go, lifetime);
            }
        }

        /// <summary>Drops a reward box carrying the gacha loot; the box removes itself.</summary>
        public void CreateRewardAndForget(PrefabID prefab, ActorPosition position, bool parented, string layerName, string gachaLoot)
        {
            GameObject go = Create(prefab, position, parented, layerName, 0);
            RewardBoxDrop box = go ? go.GetComponent<RewardBoxDrop>() : null;
            if (box)
            {
                box.SetGachaLoot(gachaLoot);
            }
        }

        /// <summary>
        /// An instance of the prefab at the position: its child when parented, else placed there
        /// under the arena root.
        /// </summary>
        private GameObject Create(PrefabID prefab, ActorPosition position, bool parented, string layerName, int layerOrder)
        {
            GameObject source = CatPrefabLoader.Get.LoadPrefabDirect(prefab.ToString());
            Transform anchor = CatPosLookup.GetObj(position);
            if (!source || anchor == null)
            {
                KoLogger.LogWarning("UI", string.Format("Cannot create {0} at {1}", prefab, position));
                return null;
            }
            GameObject go = Instantiate(source, parented ? anchor : arenaRoot, false);
            go.transform.position = anchor.position;
            UITools.SetSpriteLayer(go, layerName, layerOrder);
            return go;
        }

        public void ClearAccomplishmentBlocks()
        {
            foreach (Transform block in accomplishmentRoot.Cast<Transform>().ToList())
            {
                Destroy(block.gameObject);
            }
        }
        #endregion

        public double GetTapDamage()
        {
            return tapPanel ? tapPanel.GetDamage() : 0.0;
        }
    }
}
