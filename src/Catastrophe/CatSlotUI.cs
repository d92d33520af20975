using Quavarel;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
    /// <summary>
    /// An empty arena slot on screen: its price, its buy button (which opens the collection to pick
    /// a cat for the slot) and whether it is already owned.
    /// </summary>
    public class CatSlotUI : KoBaseMonoBehaviour, ICatSlotUI
    {
        /// <summary>Sent when the row of cat cards scrolls.</summary>
        public const string SCROLLED_TICKERS = "SCROLLED_TICKERS";

        public Text costLabel;
        public Button purchaseButton;
        public GameObject ownedMarker;

        public CatSlotUpdate ButtonHandler { get; set; }
        public int DiscountLocation { get; set; }
        private bool mOwned;

        public bool Owned
        {
            get { return mOwned; }
            set
            {
                mOwned = value;
                if (ownedMarker != null)
                {
                    ownedMarker.SetActive(value);
                }
            }
        }

        public bool Visible
        {
            get { return gameObject.activeSelf; }
            set { gameObject.SetActive(value); }
        }

        public double PurchaseCost
        {
            set
            {
                if (costLabel != null)
                {
                    costLabel.text = MathTools.CreateFriendlyNumString(value);
                }
            }
        }

        public bool CanPurchase
        {
            set
            {
                if (purchaseButton != null)
                {
                    purchaseButton.interactable = value;
                }
            }
        }

        /// <summary>The buy button's onClick target.</summary>
        public void OnPurchaseClicked()
        {
            if (ButtonHandler != null)
            {
                ButtonHandler.Clicked();
            }
        }

        public void RemoveFromContainer()
        {
            Destroy(gameObject);
        }
    }
}
