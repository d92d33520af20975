/*
 * Lazily caches a double from a supplied delegate, which runs on the first GetValue after
 * construction or after SetDirty.
 */
using Quavarel;
using UnityEngine;

namespace Catastrophe
{
	public class CachedDouble
	{
		public delegate double DoubleCalculationFunc();

		private double mCachedDouble;
		private bool mCacheValid;
		private DoubleCalculationFunc mUpdateFunc;
		
		public CachedDouble( DoubleCalculationFunc updateFunc )
		{
			mUpdateFunc = updateFunc;
			mCacheValid = false;
		}
		
		public double GetValue()
		{
			if( !mCacheValid )
			{
				// Later reads return this stored value until SetDirty is called.
				mCachedDouble = mUpdateFunc();
				mCacheValid = true;
			}
			return mCachedDouble;
		}
		
		public void SetDirty()
		{
			mCacheValid = false;
		}
		
	}
}
