/*
 * Formats large doubles for display by scaling them down in powers of 1000 and pairing the result
 * with a scale suffix; it also provides weighted random picks and a stepped compounding value.
 * AdjustNumber does the scaling for every formatter, and the string-returning overloads join the
 * value and suffix with a space.
 */
using Catastrophe;
using Quavarel;
using Quavarel.Assistants;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using EU = Quavarel.Assistants.ExtensionUtil;
using Quavarel.Managers;

namespace Catastrophe {
public static class MathTools
{
	public const string cMoneyFormatNonUnits = "###,##0.00";
	public const string cMoneyFormatUnits = "###,##0.##";
	public const string cMoneyFormatNonUnitsLong = "###,##0.000000";
	public const string cMoneyFormatUnitsLong = "###,##0.##";

	/// <summary>
	/// Divides by 1000 while the value exceeds 1000, counting the divisions, and returns the count
	/// as a ScaleName; 1,500,000 becomes 1.5 with a count of 2. A value within 0.0005 of 1000 takes
	/// one more step, so 1000 exactly becomes 1 with a count of 1.
	/// </summary>
	public static ScaleName AdjustNumber( ref double profitValue) {
		if (Double.IsPositiveInfinity( profitValue ) ) {
			return ScaleName.Unit;
		}
		int scaleCount = 0;
		while( profitValue > 1000d) {
			profitValue = profitValue / 1000d;
			++scaleCount;
		}
		if (profitValue + 0.0005 >= 1000d) {
			profitValue /= 1000d;
			++scaleCount;
		}
		return (ScaleName)scaleCount;
	}

	/// <summary>
	/// Returns the smallest listed value strictly above currentValue, or UInt32.MaxValue when there
	/// is none; for example, 5 with 3, 7 and 9 gives 7.
	/// </summary>
	public static UInt32 FindNextHighest( UInt32 currentValue, params UInt32[] valueList )
	{
		UInt32 best = UInt32.MaxValue;
		for( int i = 0; i < valueList.Length; ++i )
		{
			UInt32 value = valueList[ i ];
			if( value > currentValue && value < best )
			{
				best = value;
			}
		}
		return best;
	}

	public static void CreateFriendlyNumString( double value, out string valueText, out string scaleText ) {
		CultureInfo currentCulture = CultureInfo.CurrentCulture;
		if( double.IsPositiveInfinity( value ) )
		{
			valueText = "Infinity";
			scaleText = string.Empty;
			return;
		}
		// Scale 0 shows the floored whole number; other scales keep two decimals that are
		// truncated, not rounded, so 1.239 shows as 1.23.
		ScaleName name = AdjustNumber( ref value );
		if( (int)name == 0 ) {
			value = Math.Floor( value );
			valueText = value.ToString( cMoneyFormatUnits, currentCulture );
			scaleText = string.Empty;
		} else {
			string format = "{0:0.00}";
			valueText = string.Format( currentCulture, format, Math.Truncate( value * 100d ) / 100d );
			if( valueText.EndsWith( ".000" ) )
			{
				valueText = valueText.Substring( 0, valueText.Length - 4 );
			}
			// From scale 57 upward the suffix is an exponent equal to the scale times three, so 57
			// gives e171.
			if( (int)name >= 57 )
			{
				scaleText = "e" + ( (int)name * 3 ).ToString( "N0" );
			}
			else
			{
				scaleText = name.ToString();
			}
		}
	}

	/// <summary>
	/// Works like CreateFriendlyNumString, except that scaled values drop their decimals by
	/// flooring.
	/// </summary>
	public static void CreateFriendlyNumFloorString( double value, out string valueText, out string scaleText ) {
		CultureInfo currentCulture = CultureInfo.CurrentCulture;
		if( double.IsPositiveInfinity( value ) )
		{
			valueText = "Infinity";
			scaleText = string.Empty;
			return;
		}
		ScaleName name = AdjustNumber( ref value );
		if( (int)name == 0 ) {
			value = Math.Floor( value );
			valueText = value.ToString( cMoneyFormatUnits, currentCulture );
			scaleText = string.Empty;
		} else {
			string format = "{0:0}";
			valueText = string.Format( currentCulture, format, Math.Floor( value ) );
			if( valueText.EndsWith( ".000" ) )
			{
				valueText = valueText.Substring( 0, valueText.Length - 4 );
			}
			if( (int)name >= 57 )
			{
				scaleText = "e" + ( (int)name * 3 ).ToString( "N0" );
			}
			else
			{
				scaleText = name.ToString();
			}
		}
	}

	public static void CreateFriendlySmallNumString( double value, out string valueText, out string scaleText ) {
		CultureInfo currentCulture = CultureInfo.CurrentCulture;
		if( double.IsPositiveInfinity( value ) )
		{
			valueText = "Infinity";
			scaleText = string.Empty;
			return;
		}
		// The scale is discarded: only the scaled value is shown, with two truncated decimals and
		// no suffix.
		AdjustNumber( ref value );
		valueText = string.Format( currentCulture, "{0:0.00}", Math.Truncate( value * 100d ) / 100d );
		scaleText = string.Empty;
	}



	public static void CreateFriendlyLongNumString( double value, out string valueText, out string scaleText ) {
		CultureInfo currentCulture = CultureInfo.CurrentCulture;
		if( double.IsPositiveInfinity( value ) )
		{
			valueText = "Infinity";
			scaleText = string.Empty;
			return;
		}
		ScaleName name = AdjustNumber( ref value );
		if( (int)name == 0 ) {
			value = Math.Floor( value );
			valueText = value.ToString( cMoneyFormatUnits, currentCulture );
			scaleText = string.Empty;
		} else if (name == ScaleName.K) {
			value *= 1000d;
			value = Math.Floor( value );
			valueText = value.ToString( MathTools.cMoneyFormatUnits, currentCulture );
			scaleText = string.Empty;
		} else if (name == ScaleName.M && value < 10d) {
			value *= 1000000d;
			value = Math.Floor( value );
			valueText = value.ToString( MathTools.cMoneyFormatUnits, currentCulture );
			scaleText = string.Empty;
		} else {
			valueText = value.ToString( cMoneyFormatNonUnitsLong, currentCulture );
			if( valueText.EndsWith( ".000" ) )
			{
				valueText = valueText.Substring( 0, valueText.Length - 4 );
			}
			if( (int)name >= 57 )
			{
				scaleText = "e" + ( (int)name * 3 ).ToString( "N0" );
			}
			else
			{
				scaleText = name.ToString();
			}
		}
	}

	public static string CreateFriendlyNumString( double value )
	{
		string valueText;
		string scaleText;
		CreateFriendlyNumString( value, out valueText, out scaleText );
		if( !string.IsNullOrEmpty( scaleText ) )
		{
			valueText += " " + scaleText;
		}
		return valueText;
	}

	public static string CreateFriendlyLongNumString( double value )
	{
		string valueText;
		string scaleText;
		CreateFriendlyLongNumString( value, out valueText, out scaleText );
		if( !string.IsNullOrEmpty( scaleText ) )
		{
			valueText += " " + scaleText;
		}
		return valueText;
	}





	/// <summary>
	/// Given a list of "items" and a list of "weights" for each item, randomly chooses an index based on the weight 
	/// of each.  For example, if the weights are 0, 10, 20, the first item will never get chosen, the second item 
	/// will get chosen once every 3 times, the third will get chosen twice every 3 times.  The things get chosen
	/// in proportion to their weights.
	/// </summary>
	public static ItemType GetRandom< ItemType >( List< ItemType > items, List< int > weights )
	{
		ItemType rv = default( ItemType );

		// Needs at least as many weights as items; otherwise the default is returned.
		if( items != null && weights != null && items.Count <= weights.Count ) {

			// Step 1: Count up total weight
			int totalWeight = 0;
			for( int i = 0; i < items.Count && i < weights.Count; ++i ) {
				totalWeight += weights[ i ];
			}
			// Step 2: Choose some number between 0 and the total weight
			int chosenValue = UnityEngine.Random.Range( 0, totalWeight ) + 1;

			// Reduce our random selection by removing the weights of the things up to and including the one we choose
			int i1 = 0;
			// The loop ends once the running value reaches 0 or below, so rv is set once, to the
			// item whose cumulative weight first covers the draw; a total weight of zero returns
			// the default.
			while( chosenValue > 0 && totalWeight > 0 )
			{
				int firstVal = weights[ i1++ ];
				chosenValue -= firstVal;
				// Once we run out, choose the last option that we accessed so don't set us past the first time we went negative
				if( chosenValue <= 0 )
				{
					rv = items[ i1 - 1 ];
				}
			}
		}

		return rv;
	}

	public static ItemType GetRandom< ItemType >( List< ItemType > items, List< float > weights )
	{
		ItemType rv = default( ItemType );

		if( items != null && weights != null && items.Count <= weights.Count ) {
			float totalWeight = 0;
			weights.ForEach( delegate( float weight ) {
				totalWeight += weight;
			} );
			// Float Random.Range includes both bounds; weights are then subtracted in order, and
			// the pick is the item that takes the value to 0 or below.
			float value = UnityEngine.Random.Range( 0, totalWeight );
			int index = 0;
			while( value > 0 && totalWeight > 0 && index < items.Count )
			{
				float itemWeight = weights[ index++ ];
				value -= itemWeight;
				if( value <= 0 )
				{
					rv = items[ index - 1 ];
				}
			}
		}

		return rv;
	}

	/// <summary>
	/// Counts whole steps of levelsPerStep. Scales are applied from the last entry back, each
	/// multiplying once for every remaining step above its starting step and using those steps up.
	/// For example, base 5, scales 1.1 and 1.5 starting at steps 0 and 3, and level 50 at 10 levels
	/// per step give 5 steps: two take 1.5 and three take 1.1, so 5 × 2.25 × 1.331 ≈ 14.97.
	/// </summary>
	public static double CalcStepValue( int level, int levelsPerStep, double baseValue, List< double > stepCompoundScales, List< int > stepCompoundScalesStartingStep )
	{
		int nSteps = level / levelsPerStep;
		double repTime = baseValue;

		if ( nSteps > 0 )
		{
			double percentAdd = 1;
			for ( int i = stepCompoundScales.Count - 1; i >= 0; --i )
			{
				int startingStep = stepCompoundScalesStartingStep[ i ];
				double multVal = stepCompoundScales[ i ];
				while ( nSteps > startingStep )
				{
					percentAdd *= multVal;
					nSteps -= 1;
				}
			}
			repTime = baseValue * percentAdd;
		}
		// The result is always rounded to a whole number, including the base value when no step is
		// reached, so the example above gives 15.
		repTime = Math.Round( repTime );
		return repTime;
	}



}
}
