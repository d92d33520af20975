/*
 * Models a level-and-notch progression: each level has several notches, and ranges ordered by
 * upperRange set each level's cost growth, notch count and output multiplier. NotchedLevelDef
 * computes cost and multiplier for a NotchedLevel and advances it one notch at a time, rolling
 * over to the next level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Catastrophe
{
	[Serializable]
	public class NotchedLevel 
	{
		public int level;
		public int notch;

		public NotchedLevel ()
		{
			level = 1;
			notch = 1;
		}
	}

	[Serializable]
	public class NotchedLevelRangeDef
	{
		public float costMultiplier;
		public int upperRange;
		public int notchCount;
		public float notchPercentage;
		public float resultMult;

		public NotchedLevelRangeDef ()
		{
		}
	}

	[Serializable]
	public class NotchedLevelDef
	{
		public double baseCost;
		public List< NotchedLevelRangeDef > rangeDefs;
		public int maxLevel;

		public NotchedLevelDef ()
		{
			baseCost = 0;
			rangeDefs = new List< NotchedLevelRangeDef >();
		}

		public double CalcCost( NotchedLevel notchedLevel )
		{
			return CalcCost( notchedLevel.level, notchedLevel.notch );
		}

		public double CalcMult( NotchedLevel notchedLevel )
		{
			return CalcMult( notchedLevel.level, notchedLevel.notch );
		}

		/// <summary>
		/// This gives a continuous cost: it adds the difference between the previous and the new
		/// multiplier's curves at each boundary where the multiplier changes. A boundary counts
		/// once level passes the upperRange of the range before it.
		/// </summary>
		public double CalcContinuousAdjust( int level ) {
			float prevCostMult = rangeDefs[ 0 ].costMultiplier;
			double additionalAmount = 0;

			for( int i = 1; i < rangeDefs.Count; ++i ) {
				// For example, baseCost 10 with multiplier 2 up to level 5 and multiplier 3 after
				// it gives an adjustment at level 7 of 10×2^5 − 10×3^5 = −2110, so the cost is
				// 21870 − 2110 = 19760, and both curves give 320 at level 5.
				if( rangeDefs[ i - 1 ].upperRange >= level ) {
					//we're past where we need to be with our calculations
					break;
				}
				if( prevCostMult != rangeDefs[ i ].costMultiplier ) {
					//we're going to need an adjustment!
					additionalAmount -= baseCost * Math.Pow( rangeDefs[ i ].costMultiplier, rangeDefs[ i - 1 ].upperRange );
					additionalAmount += baseCost * Math.Pow( prevCostMult, rangeDefs[ i - 1 ].upperRange );
					prevCostMult = rangeDefs[ i ].costMultiplier;
				}
			}

			return additionalAmount;
		}
			
		public double CalcCost( int level, int notch ) {
			NotchedLevelRangeDef ldef = FindRangeDef( level );
			double additionalAdjust = CalcContinuousAdjust ( level );
			double baseCostResult = additionalAdjust + baseCost * Math.Pow( ldef.costMultiplier, level );
			// Notches scale the cost linearly within a level: notch 3 of 4 costs 1.5 times notch
			// 1.
			double result = baseCostResult * ( 1 + ( double )( notch - 1 ) / ( double )ldef.notchCount );
			return result;
		}

		public double CalcMult( int level, int notch ) {
			NotchedLevelRangeDef ldef = FindRangeDef( level );
			// Each notch past the first adds notchPercentage to the range's resultMult.
			return ldef.resultMult + ( ( double)( notch - 1 ) * ( double )ldef.notchPercentage );
		}

		/// <summary>
		/// Returns the first range whose upperRange is at least level, so ranges must be in
		/// ascending order; a level above the last range gives null.
		/// </summary>
		public NotchedLevelRangeDef FindRangeDef( int level )
		{
			for ( int i = 0; i < rangeDefs.Count; i++ )
			{
				NotchedLevelRangeDef ldef = rangeDefs[ i ];
				if ( level <= ldef.upperRange ) {
					return ldef;
				}
			}
			return null;
		}

		public void AddNotch( NotchedLevel nl )
		{
			NotchedLevelRangeDef ldef = FindRangeDef( nl.level );
			// At the last notch the level rises and the notch returns to 1, unless the level is
			// already maxLevel, where nothing changes; maxLevel stays 0 until CalcMaxLevel runs.
			if ( nl.notch >= ldef.notchCount ) {
				if( nl.level < maxLevel ) {
					nl.notch = 1;
					++nl.level;
				}
			} else {
				++nl.notch;
			}
		}
		public void CalcMaxLevel()
		{
			if( rangeDefs != null && rangeDefs.Count > 0 )
			{
				maxLevel = rangeDefs[ rangeDefs.Count - 1 ].upperRange;
			}
			else
			{
				maxLevel = 0;
			}
		}
	}
}
