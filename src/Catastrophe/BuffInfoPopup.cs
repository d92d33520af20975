/*
 * Lists a cat's bonuses in a popup with one pooled entry per bonus, marking each as active unless
 * it is not owned. Entries are reused across openings, and surplus ones are hidden. Closing
 * dispatches CLOSE_BUFF_POPUP before the base close.
 */
using UnityEngine;
using Quavarel.UI;
using Quavarel;
using Quavarel.Managers;
using System.Collections.Generic;

namespace Catastrophe
{
	public class BuffInfoPopup : UIPopupBase
	{
		[SerializeField]
		GameObject buffEntry;
		[SerializeField]
		GameObject container;

		CatInstance cat;
		List<CatCardBuffEntry> buffs = new List<CatCardBuffEntry>();

		public override void OnInitialize( object[] args )
		{
			// args[0] must be a CatInstance, or the cast throws.
			cat = (CatInstance) args[ 0 ];
			for( int i = 0; i < cat.data.bonuses.Count; i++ )
			{
				CatCardBuffEntry entry = null;
				// Pooled entries from earlier openings are reused, and new ones are created only
				// past the pool's size: 3 pooled entries and 5 bonuses creates two.
				if( i < buffs.Count )
				{
					entry = buffs[ i ];
				}
				else
				{
					GameObject newBG = MonoBehaviour.Instantiate(buffEntry,Vector3.zero,Quaternion.identity) as GameObject;
					// The entry is parented first, then its scale and anchored position are reset
					// so the clone sits at the container's origin at unit size.
					newBG.transform.SetParent(container.transform);
					newBG.transform.localScale = Vector3.one;
					newBG.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
					entry = newBG.GetComponent<CatCardBuffEntry>();
					buffs.Add(entry);
				}

				bool buffEntryIsActive = false;

				// Any owned state other than NotOwned counts as active.
				buffEntryIsActive = (cat.GetBonusIndexOwnedState(i) == CatInstance.CatBonusOwnedState.NotOwned) ? false : true;

				entry.gameObject.SetActive( true );
				entry.SetData( cat.data.bonuses[ i ], buffEntryIsActive, false );
			}
			// Hides leftover pooled entries: 5 pooled entries and 3 bonuses hides indices 3 and 4.
			for( int i = cat.data.bonuses.Count; i < buffs.Count; i++ )
			{
				buffs[ i ].gameObject.SetActive( false );
			}
		}

		public override void AnimateAndClose()
		{
			KoEvents.DispatchEvent( "CLOSE_BUFF_POPUP" );
			base.AnimateAndClose();
		}
	}
}
