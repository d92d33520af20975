/*
 * Popup that closes itself when a "dialogueEntityStarted" event fires, and holds the popup game
 * phase while enabled.
 */
using Catastrophe;
using Quavarel;
using Quavarel.Core;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;

public class PopupCredits : UIPopupBase, IEventListener
{
	public override void OnInitialize(params object[] args)
	{
		base.OnInitialize(args);

		KoEvents.RegisterEventListener("dialogueEntityStarted", this, delegate {
			AnimateAndClose();
		});
	}

	private void OnEnable()
	{
		GamePhases.Get.Push(GamePhase.Popup, true);
	}

	private void OnDisable()
	{
		GamePhases.Get.Pop(true);
	}
}
