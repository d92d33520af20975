/*
 * Lazily caches a Modifier from a supplied delegate and ties it to one stat ID, so a
 * modifier-change event can invalidate it; GetValue recomputes only after construction, SetDirty
 * or a matching CheckIfDirty.
 */
using Quavarel;
using UnityEngine;

namespace Catastrophe
{
	public class CachedModifier
	{
		public delegate Modifier ModifierCalculationFunc();
		
		private string mStatID;
		private Modifier mCachedMod;
		private bool mCacheValid;
		private ModifierCalculationFunc mUpdateFunc;
		
		public CachedModifier( string statID, ModifierCalculationFunc updateFunc )
		{
			mStatID = statID;
			mUpdateFunc = updateFunc;
			mCacheValid = false;
		}
		
		public Modifier GetValue()
		{
			if( !mCacheValid )
			{
				mCachedMod = mUpdateFunc();
				mCacheValid = true;
			}
			return mCachedMod;
		}
		
		public void SetDirty()
		{
			mCacheValid = false;
		}
		
		public void CheckIfDirty( ModifierChangedEvent modifierChangedEvent )
		{
			// A null event always invalidates; otherwise only a change affecting this stat in the
			// Global scope does.
			if( modifierChangedEvent == null || 
			   modifierChangedEvent.IsModifierAffected( mStatID, "Global" ) )
			{
				SetDirty();
			}
		}
	}
}
