/*
 * Shows one cat's card in a popup. OnInitialize takes the cat instance and an optional second
 * argument, then either rebuilds the card kept from an earlier call or creates one from the prefab
 * under the container. It shows the eject button only for cats with ticker save data, and only
 * once the core tutorial is complete, and it sets the localized name. It then subscribes to the
 * eject and close events, and both of them run AnimateAndClose. OnEnable and OnDisable push and
 * pop the CatCard game phase on top of Arena.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using Quavarel;
using Quavarel.UI;

namespace Catastrophe
{
	public class CatCardPopup : UIPopupBase, IEventListener
	{
		public const string CLOSE_CAT_CARD = "closeCatCard";

		[SerializeField] private GameObject catCardPrefab;
		[SerializeField] private GameObject container;
		[SerializeField] private Text catName;
		[SerializeField] private GameObject ejectButton;
		[SerializeField] private Button ejectButtonButton;
		[SerializeField] private Image ejectButtonPriceImage;
		[SerializeField] private Text ejectButtonPriceText;
		[SerializeField] private Sprite hardCurrency;
		[SerializeField] private Sprite mediaAvailable;

		private CatUI ui;
		private CatInstance instance;
		private CatCard catCard;

		public override void OnInitialize (object[] args)
		{
			// args[0] must be a CatInstance; if the first argument is missing or has the wrong
			// type, this line throws.
			instance = (CatInstance) args[0];

			// Sets the default viewport tweak ID. A second argument is used as the CatUI if it is
			// one and is otherwise cast to int, so any other type throws.
			int tweakIDViewportCat = 3;
			if (args.Length > 1)
			{
				if (args[1] is CatUI) {
					ui = (CatUI) args[1];
				} else {
					tweakIDViewportCat = (int) args[1];
				}
			}


			// Cats without ticker save data get CatSlotID.Null.
			CatSlotID catSlot = instance.tickerSave != null ? instance.tickerSave.catSlot : CatSlotID.Null;

			// The card is created once and reused on later OnInitialize calls. RebuildCard is not
			// passed the tweak ID or the exit phases, so only the first call supplies them.
			if (catCard != null)
			{
				catCard.RebuildCard(instance, ui, catSlot);
			}
			else
			{
				GameObject card = Instantiate(catCardPrefab, Vector3.zero, Quaternion.identity, container.transform);
				catCard = card.GetComponent<CatCard>();
				card.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
				var phasesToExit = new List<GamePhase> {GamePhase.Arena, GamePhase.CatCard};

				catCard.Initialize(instance, ui, tweakIDViewportCat, phasesToExit, catSlot);
			}

			ejectButton.SetActive(instance.tickerSave != null && CatDialogueManager.Get.IsCoreTutorialComplete);
			CatCard.InitEjectButton(ejectButtonButton, ejectButtonPriceImage, ejectButtonPriceText, mediaAvailable, hardCurrency);

			catName.text = CatLocalizationManager.Get.Translate(instance.data.name);

			RegisterEvents();
		}

		public void RegisterEvents ()
		{
			KoEvents.RegisterEventListener ("cat_ejected", this, AnimateAndClose);
			KoEvents.RegisterEventListener (CLOSE_CAT_CARD, this, AnimateAndClose);
		}

		public void UnRegisterEvents ()
		{
			KoEvents.RemoveListener (this);
		}

		public void EjectCat ()
		{
			if (catCard) {
				catCard.EjectCat ();
			}
		}

		public void OnEnable ()
		{
			// CatCard is pushed only directly on Arena, and OnDisable pops only when CatCard is on
			// top. This keeps the phase stack unchanged when some other phase sits above.
			if (GamePhases.Get.PeekTop() == GamePhase.Arena) {
				GamePhases.Get.Push(GamePhase.CatCard, true);
			}
		}

		public void OnDisable ()
		{
			if (GamePhases.Get.PeekTop() == GamePhase.CatCard) {
				GamePhases.Get.Pop(true);
			}
		}
	}
}
