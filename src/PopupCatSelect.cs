/*
 * Shows a popup listing the cats that pass every restriction and reports the chosen cat back to
 * the caller. OnInitialize needs a Settings struct as its first argument. It builds one entry per
 * usable cat from the battle saves, the inventory, or both, then calls Refresh to set the button
 * and label states. Entries call back into ToggleCatEntry: with confirmSelection a choice is only
 * highlighted until OnSelectClicked, otherwise the popup closes at once. Cancelling invokes the
 * callback with null, while selecting passes the cat and also stores it in returnValues.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Catastrophe;
using Quavarel;
using Quavarel.Core;
using Quavarel.Extensions;
using Quavarel.Managers;
using Quavarel.UI;

public class PopupCatSelect : UIPopupBase
{
	[Header("General")]
	[SerializeField]
	protected GameObject titleRoot;

	[SerializeField]
	protected Text titleLabel;

	[SerializeField]
	protected Text descLabel;

	[SerializeField]
	protected Text noUsableCatsLabel;

	[SerializeField]
	protected GameObject closeButton;

	[SerializeField]
	protected Button selectButton;

	[Header("Content")]
	[SerializeField]
	protected GameObject entryPrefab;

	[SerializeField]
	protected Transform container;

	/// <summary>
	/// Picks which lists OnInitialize reads; with InventoryAndBattle the battle cats are listed
	/// first, then the inventory cats.
	/// </summary>
	public enum Source
	{
		Inventory,
		Battle,
		InventoryAndBattle,
	}

	public delegate void Callback(CatInstance selectedCat);

	/// <summary>
	/// Passed by value in args[0]. A null restrictions list lets every cat through, a null callback
	/// is skipped, and a null or empty title hides titleRoot.
	/// </summary>
	public struct Settings
	{
		public bool cancelable;
		public bool confirmSelection;
		public Source source;
		public List<IRestriction<CatInstance>> restrictions;
		public Callback callback;
		public string title;
		public string description;
	}

	protected Settings settings;

	protected CatSelectEntry selectedEntry;

	protected List<CatSelectEntry> entries = new List<CatSelectEntry>();

	public override void OnInitialize(params object[] args)
	{
		base.OnInitialize(args);

		// Without Settings the field keeps its default, so the callback is null and the error path
		// closes without invoking anything.
		if (args.Length > 0 && args[0] is Settings)
		{
			settings = (Settings) args[0];

			//UI Wrap
			{
				titleRoot.SetActive(!string.IsNullOrEmpty(settings.title));
				closeButton.SetActive(settings.cancelable);

				//UI
				{
					titleLabel.text = settings.title;
					descLabel.text = settings.description;
				}

				//Content
				if(settings.source == Source.Battle || settings.source == Source.InventoryAndBattle)
				{
					// The two sources are read independently, with no check for a cat that appears
					// in both.
					for (int i = 0; i < PlayerInfo.Get.tickerSaves.Count; ++i)
					{
						CatInstance catInstance = PlayerInfo.Get.tickerSaves[i].catInstance;
						if (CanUseCat(catInstance))
						{
							// Spawned at the origin and then reparented with worldPositionStays
							// false, so the entry takes its placement from the container's layout.
							GameObject copy = Instantiate(entryPrefab, Vector3.zero, Quaternion.identity);
							copy.transform.SetParent(container, false);
							CatSelectEntry entry = copy.GetComponent<CatSelectEntry>();
							entry.Initialize(catInstance, this);
							entries.Add(entry);
						}
					}
				}
				if(settings.source == Source.Inventory || settings.source == Source.InventoryAndBattle)
				{
					List<CatInstance> catInstances = CatInventoryManager.Get.GetItemsOfType<CatInstance>();
					for (int i = 0; i < catInstances.Count; ++i)
					{
						CatInstance catInstance = catInstances[i];
						if (CanUseCat(catInstance))
						{
							GameObject copy = Instantiate(entryPrefab, Vector3.zero, Quaternion.identity);
							copy.transform.SetParent(container, false);
							CatSelectEntry entry = copy.GetComponent<CatSelectEntry>();
							entry.Initialize(catInstance, this);
							entries.Add(entry);
						}
					}
				}

				// Refresh must run after the entries are built, because it reads entries.Count to
				// decide the empty label and the close button.
				Refresh();
			}
		}
		else
		{
			KoLogger.LogError("[PopupCatSelect] Initizalization settings not provided");
			AnimateAndClose();
		}
	}

	public void ToggleCatEntry(CatSelectEntry entry)
	{
		// A null entry always takes this branch, which clears the current selection and disables
		// the select button.
		if (settings.confirmSelection || entry == null)
		{
			if (selectedEntry != null)
			{
				selectedEntry.IsSelected = false;
			}

			selectedEntry = entry;
			if (selectedEntry != null)
			{
				selectedEntry.IsSelected = true;
			}

			//Button transition to interactible
			Refresh();
		}
		else
		{
			//No need to confirm just close and return selection
			AnimateAndClose(entry.Instance);
		}
	}

	/// <summary>
	/// Finds the entry holding this instance by a linear search. If no entry matches, null is
	/// passed on, which clears the selection.
	/// </summary>
	public void ToggleCatEntry(CatInstance instance)
	{
		CatSelectEntry entry = null;
		for (int i = 0; i < entries.Count; ++i)
		{
			if (entries[i].Instance == instance)
			{
				entry = entries[i];
				break;
			}
		}
		ToggleCatEntry(entry);
	}

	public void Refresh()
	{
		selectButton.interactable = selectedEntry != null;
		noUsableCatsLabel.gameObject.SetActive(entries.Count <= 0);
		// The close button is also forced on when the list is empty, so a non-cancelable popup
		// with no usable cats can still be dismissed. Example: cancelable false and 0 entries
		// gives a visible close button and a visible empty label.
		closeButton.SetActive(settings.cancelable || entries.Count <= 0);
	}

	public void OnSelectClicked()
	{
		if (selectedEntry != null)
		{
			AnimateAndClose(selectedEntry.Instance);
		}
	}

	/// <summary>
	/// The cancel path invokes the callback with null and leaves returnValues untouched.
	/// </summary>
	public override void AnimateAndClose()
	{
		if (settings.callback != null)
		{
			settings.callback.Invoke(null);
		}
		
		base.AnimateAndClose();
	}

	public void AnimateAndClose(CatInstance catInstance)
	{
		if (settings.callback != null)
		{
			settings.callback.Invoke(catInstance);
		}

		returnValues = new List<object>
		{
			catInstance
		};
		
		// Calls the base close directly so the null callback in the override does not fire after
		// the selected cat has been reported.
		base.AnimateAndClose();
	}

	protected bool CanUseCat(CatInstance catInstance)
	{
		bool usable = true;
		if (settings.restrictions != null)
		{
			// The loop condition stops at the first restriction that returns false; with an empty
			// list the result stays true.
			for (int i = 0; i < settings.restrictions.Count && usable; ++i)
			{
				usable = settings.restrictions[i].CanUseItem(catInstance);
			}
		}
		return usable;
	}

	public CatSelectEntry GetNextEntry(CatSelectEntry entry)
	{
		CatSelectEntry nextEntry = null;
		// Stops one short of the end, so the last entry, or an entry not in the list, yields null.
		// Example: with 3 entries, passing entries[2] returns null.
		for (int i = 0; i < entries.Count - 1; ++i)
		{
			if (entries[i] == entry)
			{
				nextEntry = entries[i + 1];
				break;
			}
		}

		return nextEntry;
	}

	public CatSelectEntry GetPreviousEntry(CatSelectEntry entry)
	{
		CatSelectEntry nextEntry = null;
		// Starts at index 1, so the first entry, or one not in the list, yields null.
		for (int i = 1; i < entries.Count; ++i)
		{
			if (entries[i] == entry)
			{
				nextEntry = entries[i - 1];
				break;
			}
		}

		return nextEntry;
	}

	/// <summary>
	/// Pushed on enable and popped on disable, so the phase stack stays balanced over the popup's
	/// lifetime.
	/// </summary>
	private void OnEnable()
	{
		GamePhases.Get.Push(GamePhase.Popup, true);
	}

	private void OnDisable()
	{
		GamePhases.Get.Pop(true);
	}
}
