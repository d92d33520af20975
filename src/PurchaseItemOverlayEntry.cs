/*
 * Editor row that edits one purchase item through Unity UI controls. Reading Data builds a new
 * KoPurchaseItem from the fields, and setting Data refreshes the category options first and then
 * fills the fields. The category dropdown is filled by Refresh, either when a value is assigned or
 * once loading has finished after Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Catastrophe;
using UnityEngine;
using UnityEngine.UI;
using Quavarel;
using Quavarel.Extensions;
using Quavarel.Managers;
using Quavarel.Store;
using Quavarel.Utils;
using Debugger = UnityEngine.Debug;

public class PurchaseItemOverlayEntry : KoBaseMonoBehaviour, IOverlayEntry
{
	[SerializeField]
	protected InputField idInput;

	[SerializeField]
	protected Dropdown typeInput;

	[SerializeField]
	protected InputField contextInput;

	[SerializeField]
	protected Dropdown categoryInput;

	[SerializeField]
	protected InputField itemInput;

	[SerializeField]
	protected InputField valueInput;

	[SerializeField]
	protected InputField iapInput;

	[SerializeField]
	protected InputField costCurrencyInput;

	[SerializeField]
	protected InputField costAmountInput;

	/// <summary>
	/// A lazily built list of CurrencyType names, created on first access and reused afterward.
	/// </summary>
	protected List<string> _currencyTypes;
	protected List<string> CurrencyTypes
	{
		get
		{
			if (_currencyTypes == null)
				_currencyTypes = new List<string>(Enum.GetNames(typeof(CurrencyType)));
			return _currencyTypes;
		}
	}

	/// <summary>
	/// Only the ID is required; the reward and cost fields may be empty.
	/// </summary>
	public bool IsValid 
	{
		get
		{
			bool result = true;
			result &= !string.IsNullOrEmpty(this.idInput.text);

			return result;
		}
	}

	/// <summary>
	/// Each read builds a fresh item. At most one reward is added, and only when the item or value
	/// text is present; it reuses the context text. A currency cost is set only when the currency
	/// is named and the amount parses. Example: "gems" with "12.5" sets cost["gems"] = 12.5, while
	/// "abc" as the amount adds nothing.
	/// </summary>
	public object Data
	{
		get
		{
			KoPurchaseItem data = new KoPurchaseItem();
			data.ID = this.idInput.text;
            data.PurchaseType = this.typeInput.GetValue();
            data.AnalyticsContext = this.contextInput.text;
            
            // insert the reward
            data.Rewards = new List<KoReward>();
            
            // validate reward
            if (!string.IsNullOrEmpty(this.itemInput.text) || !string.IsNullOrEmpty(this.valueInput.text))
            {
                data.Rewards.Add(new KoReward()
                {
                    Category = this.categoryInput.GetValue(),
                    Item = this.itemInput.text,
                    Value = this.valueInput.text,
                    Context = this.contextInput.text
                });
            }

            data.UnmodifiedCost = new Quavarel.Cost();
            if (!string.IsNullOrEmpty(this.iapInput.text))
            {
                data.UnmodifiedCost.iapID = this.iapInput.text;
            }

            double amount;
            if (!string.IsNullOrEmpty(this.costCurrencyInput.text) && double.TryParse(this.costAmountInput.text, out amount))
            {
                data.UnmodifiedCost[this.costCurrencyInput.text] = amount;
			}

			return data;
		}

		// Refresh runs first, so the category options exist before the category value is set. Only
		// the first reward is shown. With several currencies each one overwrites the two cost
		// fields, so the last one enumerated remains.
		set
		{
			KoPurchaseItem data = value as KoPurchaseItem;
			if (data != null)
			{
				this.Refresh();
				
				this.idInput.text = data.ID;
				this.typeInput.SetValue(data.PurchaseType);
				this.contextInput.text = data.AnalyticsContext;

				if(data.Rewards.Count > 0)
				{
					this.categoryInput.SetValue(data.Rewards[0].Category);
					this.itemInput.text = data.Rewards[0].Item;
					this.valueInput.text = data.Rewards[0].Value;	
				}

			    if (data.UnmodifiedCost != null)
			    {
			        this.iapInput.text = data.UnmodifiedCost.iapID ?? string.Empty;
			        data.UnmodifiedCost.Currencies.ForEach((string key, double amount) =>
			        {
			            this.costCurrencyInput.text = key;
			            this.costAmountInput.text = amount.ToString();
			        });
			    }
			}
		}
	}

	protected override void Start()
	{
		base.Start();
		StartCoroutine(DelayStart());
	}

	/// <summary>
	/// Rebuilds the options from the RewardCategory names on each call and replaces any existing
	/// list.
	/// </summary>
	public void Refresh()
	{
		List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
		
		string[] enumNames = Enum.GetNames(typeof(RewardCategory));
		for(int i = 0; i < enumNames.Length; i++)
		{
			options.Add(new Dropdown.OptionData(enumNames[i]));
		}
		
		this.categoryInput.options = options;
	}

	
	/// <summary>
	/// The do-while waits at least one end of frame, then keeps waiting while the loader reports
	/// loading, and only then fills the categories.
	/// </summary>
	protected IEnumerator DelayStart()
	{
		do
		{
			yield return new WaitForEndOfFrame();
		}
		while (KoSingletonManager<KoLoader>.Get.IsLoading);
		
		Refresh();
	}
}
