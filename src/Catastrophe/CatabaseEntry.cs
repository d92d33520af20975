using System.Collections.Generic;
using Quavarel;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
    /// <summary>
    /// One cat in the catabase list. The panel fills in its pictures and state; clicking it opens
    /// the cat's card, and Next and Previous link the entries in list order for paging.
    /// </summary>
    public class CatabaseEntry : KoBaseMonoBehaviour
    {
        /// <summary>Debug switch: blurs the entries' portraits.</summary>
        public static bool debugBlurCatabase;

        public Image icon;
        public Image iconBorder;
        public Image border;
        public Image catRarityIcon;
        public List<Image> starImages = new List<Image>();
        public GameObject mergeNotifier;
        [SerializeField] protected GameObject selectedFrame;
        [SerializeField] protected GameObject battleMarker;
        [SerializeField] protected GameObject blurOverlay;

        [HideInInspector] public CatabasePanel catabase;
        [HideInInspector] public ICatUI catUI;
        [HideInInspector] public int proxyIndex;
        [HideInInspector] public bool isSaturated;
        [HideInInspector] public bool IsCatUI;
        [HideInInspector] public CatabaseEntryUIState uiState;

        private bool mIsBattle;

        public ICatEntry CatEntry { get; set; }
        public CatabaseEntry Next { get; set; }
        public CatabaseEntry Previous { get; set; }

        public CatInstance Instance
        {
            get { return CatEntry != null ? CatEntry.Instance : null; }
        }

        public bool isBattle
        {
            get { return mIsBattle; }
            set
            {
                mIsBattle = value;
                if (battleMarker)
                {
                    battleMarker.SetActive(value);
                }
            }
        }

        public bool SelectedFrameActive
        {
            set
            {
                if (selectedFrame)
                {
                    selectedFrame.SetActive(value);
                }
            }
        }

        void Update()
        {
            if (blurOverlay && blurOverlay.activeSelf != debugBlurCatabase)
            {
                blurOverlay.SetActive(debugBlurCatabase);
            }
        }

        public void OpenCard()
        {
            if (catabase && Instance != null)
            {
                catabase.OpenCard(Instance, catUI, this);
            }
        }

        /// <summary>
        /// Clears what the entry showed before it is reused from the pool.
        /// </summary>
        public void ResetEntry()
        {
            CatEntry = null;
            Next = Previous = null;
            catUI = null;
            uiState = null;
            proxyIndex = 0;
            isBattle = false;
            IsCatUI = false;
            SelectedFrameActive = false;
            if (mergeNotifier)
            {
                mergeNotifier.SetActive(false);
            }
        }
    }
}
