/*
 * Lets only cats whose data.actorID matches the stored ID pass; the IItem overload rejects
 * non-CatInstance items, and SetActorID can change the ID later.
 */
using UnityEngine;

namespace Catastrophe
{
	public class CatActorIDRestriction : Quavarel.IRestriction<CatInstance>, Quavarel.IRestriction<Quavarel.IItem>
	{
		protected ActorID id;
		
		public CatActorIDRestriction (ActorID ID)
		{
			this.id = ID;
		}
		public bool CanUseItem (CatInstance cat)
		{
			return cat.data.actorID == id;
		}

		public bool CanUseItem (Quavarel.IItem item)
		{
			return (item is CatInstance) && (item as CatInstance).data.actorID == this.id;
		}
	
		public void SetActorID (ActorID actorID)
		{
			this.id = actorID;
		}
	
	}
		
}
