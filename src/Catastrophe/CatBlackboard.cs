/*
 * Singleton store of named boolean flags that can announce changes through KoEvents. SetBool
 * writes only when the name is new or the value differs. It dispatches an event only for names
 * that RegisterBoolInterest has registered. Both sides build the event name with CalcEventName,
 * the enum name plus "_bb".
 */
using System;
using System.Collections.Generic;
using Quavarel;
using Quavarel.Core;
using Quavarel.Diagnostics;

namespace Catastrophe
{
	public class CatBlackboard : PureSingletonNoUpdate<CatBlackboard>
	{
		private Dictionary<CatBlackboardBoolName, bool> mBlackboardBools = new Dictionary<CatBlackboardBoolName, bool>();
		private HashSet<CatBlackboardBoolName> mBlackboardBoolListeners = new HashSet<CatBlackboardBoolName>();

		public CatBlackboard()
		{

		}

		public bool HasBool(CatBlackboardBoolName boolName)
		{
			return mBlackboardBools.ContainsKey(boolName);
		}

		public bool GetBool(CatBlackboardBoolName boolName)
		{
			// The dictionary indexer throws KeyNotFoundException for a name never set. HasBool or
			// TryGetBool avoid this.
			return mBlackboardBools[boolName];
		}

		public bool TryGetBool(CatBlackboardBoolName boolName, out bool boolValue)
		{
			return mBlackboardBools.TryGetValue(boolName, out boolValue);
		}

		public void SetBool(CatBlackboardBoolName boolName, bool newVal)
		{
			// The first SetBool for a name always stores, and may dispatch, even when the value is
			// false.
			bool oldVal = false;
			bool doSet = true;
			if (mBlackboardBools.TryGetValue(boolName, out oldVal))
			{
				doSet = newVal != oldVal;
			}

			if (doSet)
			{
				mBlackboardBools[boolName] = newVal;

				if (mBlackboardBoolListeners.Contains(boolName))
				{
					KoEvents.DispatchEvent(CalcEventName(boolName), newVal);
				}
			}
		}

		public void RegisterBoolInterest(IEventListener eventListener, CatBlackboardBoolName val, KoEvents.EventWithMessage eventWithMessage)
		{
			KoEvents.RegisterEventListener(CalcEventName(val), eventListener, eventWithMessage);
			// The HashSet ignores repeat registrations, and the shown code never removes a name
			// from it.
			mBlackboardBoolListeners.Add(val);
		}

		public static string CalcEventName(CatBlackboardBoolName val)
		{
			return val.ToString() + "_bb";
		}
	}
}
