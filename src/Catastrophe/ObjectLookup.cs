using UnityEngine;
using System;
using System.Collections.Generic;

namespace Catastrophe
{
    /// <summary>
    /// Each distinct combination of type arguments has its own static instance. UniqueObjType is
    /// not used in the body; it only separates lookups that share enum and object types. enumList
    /// and objList stay parallel, with one slot per enum value.
    /// </summary>
    public class ObjectLookup<EnumType, ObjType, UniqueObjType> : MonoBehaviour 
        where EnumType : IConvertible
        where ObjType : UnityEngine.Object
	{
		private static ObjectLookup<EnumType, ObjType, UniqueObjType> _instance;
		
		public List<EnumType> enumList;
		public List<ObjType> objList;
		
		/// <summary>
		/// The most recently enabled instance replaces any earlier one, with a warning.
		/// </summary>
		public void OnEnable()
		{
			if (ObjectLookup<EnumType, ObjType, UniqueObjType>._instance != null)
			{
				Debug.LogWarning(string.Format(
					"OnEnable: There is more than one instance of a singleton. Replacing {0} with {1}",
                    ObjectLookup<EnumType, ObjType, UniqueObjType>._instance.name, gameObject.name));
			}
			
			ObjectLookup<EnumType, ObjType, UniqueObjType>._instance = this;
			
			ResetOrResizeIfNecessary();
		}
		
		private void ResetObjs()
		{
			objList = new List<ObjType>();
			enumList = new List<EnumType>();
		}
		
		// Called by OnEnable for all the code for which singleton we use.
		public void ResetOrResizeIfNecessary()
		{
			// _instance is set before resizing because FindIndex reads the lists through it, and
			// they must be this object's current lists.
			ObjectLookup<EnumType, ObjType, UniqueObjType>._instance = this;
			
			// ResetOrResize may be called before OnEnable get to be called.
			if (objList == null)
			{
				ResetObjs();
			}
			
			// This will break if in the Atlas Lookup we remove a enum from eAtlasType.
			Array values = Enum.GetValues(typeof(EnumType));
			
			// A rebuild happens only when the counts differ. Equal counts leave the lists
			// untouched.
			if (objList.Count != values.Length)
			{
				if (objList.Count == 0)
				{
					// Expand the lookup.
					objList = new List<ObjType>(values.Length);
					enumList = new List<EnumType>(values.Length);
					
					for (int i = 0; i < values.Length; ++i)
					{
						EnumType val = (EnumType) values.GetValue(i);
						
						enumList.Add(val);
						objList.Add(null);
					}
				}
				else
				{
					// Expand the lookup.
					List<ObjType> newObjs = new List<ObjType>();
					List<EnumType> newEnum = new List<EnumType>();
					
					// According to what I read, adding to the enum "eAtlasType" is GameLogic defined in order and add-only.
					// So we iterate through the enums referencing the old enums and expanding where appropriate.
					for (int i = 0; i < values.Length; ++i)
					{
						EnumType val = (EnumType) values.GetValue(i);
						
						// This adds the newly condensed/expanded path.
						newEnum.Add(val);
						
						// Find the corresponding path in the new enum.
						int index = FindIndex(val);
						// Objects are carried over by matching enum value. A value that no longer
						// exists drops its object, and new values start as null.
						ObjType val2 = null;
						
						if (index >= 0)
						{
							val2 = objList[index];
						}
						
						newObjs.Add(val2);
					}
					
					objList = newObjs;
					enumList = newEnum;
				}
			}
		}
		
		/// <summary>
		/// Destroy is called on the instance being destroyed
		/// </summary>
		void OnDestroy()
		{
			// Destroying any instance clears the shared reference, so Initialized reports false
			// until another instance is enabled.
			ObjectLookup<EnumType, ObjType, UniqueObjType>._instance = null;
		}
		
		public bool IsReady()
		{
			if (objList == null)
			{
				return false;
			}
			
			return true;
		}

        /// <summary>
        /// Requires an enabled instance (see Initialized). Returns null for a missing enum value or
        /// an unassigned slot.
        /// </summary>
        public static ObjType GetObj(EnumType posID)
		{
            int index = ObjectLookup<EnumType, ObjType, UniqueObjType>.FindIndex(posID);
			
			if (index < 0)
			{
				// Object is possibly missing from the lookup.
				return null;
            }
			
			return ObjectLookup<EnumType, ObjType, UniqueObjType>._instance.objList[index];

		}

		public static int FindIndex(EnumType posID)
		{
            for (int i = 0; i < ObjectLookup<EnumType, ObjType, UniqueObjType>._instance.enumList.Count; ++i)
			{
                if (ObjectLookup<EnumType, ObjType, UniqueObjType>._instance.enumList[i].Equals(posID))
				{
					return i;
				}
			}
			
			return -1;
		}

        public static bool Initialized()
        {
            return ObjectLookup<EnumType, ObjType, UniqueObjType>._instance != null;
        }
	}
}
