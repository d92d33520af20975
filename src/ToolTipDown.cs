/*
 * Shows and hides a tooltip object, hiding every other instance in the scene when one is shown.
 * Show may dispatch an event. When triggerEvent is set, the tip appears only after that event
 * arrives with a true first parameter. Hide can delay closing by a float read from
 * StaticVariables, which Update counts down. HideNow, also run on enable and disable, closes at
 * once.
 */
using UnityEngine;
using UnityEngine.UI;
using Quavarel;
using Quavarel.Managers;
using System.Collections.Generic;

public class ToolTipDown : KoBaseMonoBehaviour, IEventListener
{
	//-----------------------------------------------------------------------------------
	// Variables
	//-----------------------------------------------------------------------------------

	[SerializeField] private Text desc = null;
	/// <summary>
	/// These are extra columns addressed by SetText with columnIndex 1 and up, where index 1 maps
	/// to element 0.
	/// </summary>
	[SerializeField] private List<Text> moreColumnDescs;
	[SerializeField] private GameObject toolTipObject = null;
	[SerializeField] private string eventOnShow = null;
	[SerializeField] private string triggerEvent = null;
	/// <summary>
	/// This is a key into StaticVariables for the close delay. Leaving it empty makes Hide close
	/// immediately.
	/// </summary>
	[SerializeField] private string closeDelayStaticConst = null;
	/// <summary>
	/// Seconds left before a delayed hide. Zero or less means the next check closes the tip.
	/// </summary>
	private float mCloseTimer = 0;


	//-----------------------------------------------------------------------------------
	// Implementation
	//-----------------------------------------------------------------------------------
	protected override void Start()
	{
		base.Start();
		if( IsTriggeredByEvent )
		{
			// The listener lets OnTriggerEvent show the tip when triggerEvent fires.
			KoEvents.RegisterEventListener( triggerEvent, this, OnTriggerEvent );
		}
	} // End Start


	//-----------------------------------------------------------------------------------
	// Update
	//-----------------------------------------------------------------------------------
	public void Update()
	{
		// Counts down only while a delay is pending. A 0.5 second delay at 60 fps closes after
		// about 30 frames, once the timer drops to zero or below.
		if( mCloseTimer > 0 )
		{
			mCloseTimer -= Time.deltaTime;
			CheckForClosure();
		}
	}


	void OnEnable()
	{
		// Every tip starts hidden when enabled and is hidden again when disabled, which also
		// clears any pending delay.
		HideNow();
	}


	void OnDisable()
	{
		HideNow();
	}
	//-----------------------------------------------------------------------------------
	bool IsTriggeredByEvent { get { return !string.IsNullOrEmpty( this.triggerEvent ); } }
	//-----------------------------------------------------------------------------------

	public void Show()
	{
		// Close all other tips
		CloseAllOtherTips();
		if( !string.IsNullOrEmpty( this.eventOnShow ) )
		{
			// eventOnShow is dispatched whether or not this tip waits for its trigger event.
			KoEvents.DispatchEvent( this.eventOnShow );
		}

		// If it's triggered by events, we wait to be told to show
		if( !IsTriggeredByEvent )
		{
			ShowInternal( true );
		}


	} // End Show

	//-----------------------------------------------------------------------------------

	/// Can be called from UnityEvents.
	public void Hide()
	{
		// A nonzero delay only arms the timer. CheckForClosure hides at once only when the delay
		// is zero or less, and otherwise Update hides the tip later.
		this.mCloseTimer = string.IsNullOrEmpty( this.closeDelayStaticConst ) ? 0 : KoSingletonManager<StaticVariables>.Get.GetFloat( this.closeDelayStaticConst );
		CheckForClosure();
	} // End Hide

	//-----------------------------------------------------------------------------------

	public void HideNow()
	{
		// Make sure we don't delay in this case
		this.mCloseTimer = 0;
		CheckForClosure();
	} // End HideNow

	//-----------------------------------------------------------------------------------
	void ShowInternal( bool show )
	{
		// Without a toolTipObject, showing and hiding do nothing.
		if( this.toolTipObject )
		{
			this.toolTipObject.SetActive( show );
		}
	} // End ShowInternal

	//-----------------------------------------------------------------------------------
	[System.Diagnostics.Conditional( "UNITY_EDITOR" )]
	void UNITY_EDITORLogState()
	{
	}

	//-----------------------------------------------------------------------------------
	void CloseAllOtherTips()
	{
		// Finds every active ToolTipDown in the scene, so each Show performs a scene-wide search.
		ToolTipDown[] allToolTips = GameObject.FindObjectsOfType<ToolTipDown>();
		foreach( ToolTipDown curToolTip in allToolTips )
		{
			if( curToolTip != this )
				curToolTip.HideNow();
		}
	}

	//-----------------------------------------------------------------------------------
	public void CheckForClosure()
	{
		// This only hides. A timer still running leaves the tip as it is.
		if( this.mCloseTimer <= 0 )
		{
			ShowInternal(false);
		}
	} // End CheckForClosure

	//-----------------------------------------------------------------------------------
	public void SetText( string tooltipDescription, int columnIndex=0 )
	{
		bool foundOne = false;

		// Column 0 writes desc, and any other index writes moreColumnDescs[columnIndex - 1], so 2
		// writes element 1. A negative or out-of-range index or a null list only logs an error.
		if( columnIndex == 0 )
		{
			this.desc.text = tooltipDescription;
			foundOne = true;
		}
		else if( moreColumnDescs != null )
		{
			int columnEntryIndex = columnIndex-1;
			if( columnEntryIndex >= 0 && columnEntryIndex < this.moreColumnDescs.Count )
			{
				moreColumnDescs[ columnEntryIndex ].text = tooltipDescription;
				foundOne = true;
			}
		}

		if( !foundOne )
		{
			Debug.LogError( "SetText called but moreColumnDescs not set properly" );
		}
	}


	//-----------------------------------------------------------------------------------
	void OnTriggerEvent( EventParamsInfo epi )
	{
		// The first parameter defaults to false. A false value does not hide the tip, it leaves it
		// as it is.
		bool show = epi.GetParameter<bool>( 0, false );
		if( show )
		{
			ShowInternal( true );
		}
	}

}
