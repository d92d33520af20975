/*
 * Maps ActorPosition keys to a scene Transform and a layer name through serialized entries, and
 * keeps every enabled instance in a shared static list so static callers can query it. GetObj and
 * GetString search only the first registered instance, scanning its entries in order and returning
 * the first match; with no enabled instance or no matching key they return null.
 */
using UnityEngine;
using System.Collections.Generic;
using Quavarel;

namespace Catastrophe
{
	[System.Serializable]
	public class ActorPosTranLayer
	{
		/// <summary>
		/// Key the lookups compare against; the scan stops at the first equal key, so a later
		/// duplicate entry is never returned.
		/// </summary>
		public ActorPosition actorPos;
		public Transform trans;
		public string layer;

	}
	
    public class CatPosLookup : KoBaseMonoBehaviour
    {
		/// <summary>
		/// Created on the first enable and shared by all instances; it keeps enable order, so index
		/// 0 is the earliest instance still enabled.
		/// </summary>
		private static List<CatPosLookup> mCatPosLookups;

        public List<ActorPosTranLayer> catPosLookup;
		
		private void OnEnable()
		{
            if (mCatPosLookups == null)
			{
				mCatPosLookups = new List<CatPosLookup>();
			}
			mCatPosLookups.Add(this);
		}
		
		private void OnDisable()
		{
			if (mCatPosLookups != null)
			{
				mCatPosLookups.Remove(this);
			}
		}

        public static Transform GetObj(ActorPosition posID)
        {
            // Only the first registered lookup is searched, so entries held by any instance
            // enabled later are never consulted.
            CatPosLookup posLookup = (mCatPosLookups != null && mCatPosLookups.Count > 0) ? mCatPosLookups[0] : null;

            if (posLookup != null)
            {
                return posLookup.GetObjInternal(posID);
            }
            return null;
        }
		
		private Transform GetObjInternal(ActorPosition posID)
        {
            for (int i = 0; i < catPosLookup.Count; ++i)
            {
				ActorPosTranLayer apt = catPosLookup[i];
                if (apt.actorPos == posID)
                {
                    return apt.trans;
                }
            }

            return null;
        }
		
		public static string GetString(ActorPosition posID)
		{
            CatPosLookup posLookup = (mCatPosLookups != null && mCatPosLookups.Count > 0) ? mCatPosLookups[0] : null;
			
			if (posLookup != null)
			{
				return posLookup.GetStringInternal(posID);
			}
			
			return null;
		}
		
		private string GetStringInternal(ActorPosition posID)
		{
            for (int i = 0; i < catPosLookup.Count; ++i)
            {
				ActorPosTranLayer apt = catPosLookup[i];
                if (apt.actorPos == posID)
				{
					return apt.layer;
				}
			}
			
			return null;
		}
    }
}
