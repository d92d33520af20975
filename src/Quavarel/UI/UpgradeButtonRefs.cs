using Catastrophe;
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel.UI
{
    /// <summary>
    /// The parts of one upgrade button of a cat card (CatUI keeps one set for its own button and
    /// one for each x10 / xMax clone). Parts a button lacks stay null.
    /// </summary>
    public class UpgradeButtonRefs
    {
        public GameObject buttonGO;
        public Button upgradeButton;
        public Image buttonImage;
        public Image coin;
        public Image dpsSword;
        public Image swordArt;
        public GameObject dpsReadout;
        public GameObject scaleRoot;
        public Text upgradeCost;
        public Text upgradeText;
        public Text starsNeeded;
        public Text dpsDiffText;
        public Text dpsHeaderText;
        public Text scaleText;
        public Text idealScaleText;
        public Text fullLine1;
        public Text fullLine2;
        public FriendlyNum upgradeCostText;
    }
}
