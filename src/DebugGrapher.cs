/*
 * Keeps a sliding window of the most recent numValues samples with a running total, minimum and
 * maximum, and, in play mode, owns a DebugGrapherBehaviour on its own GameObject that draws them.
 * Each AddValue updates the window and statistics and then hands this object to the behaviour
 * through SetData. The behaviour reads the Values list, MinValue, MaxValue, the screen-fraction
 * bounds and AverageAsString from it. Show toggles the drawing object and ShutDown destroys it and
 * drops the sample list.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class DebugGrapher {
    List<double> mValues;
    double mRunningTotal;
    double mRunningMin;
    double mRunningMax;
    int mNumValues;

    Vector3 mMin;
    Vector3 mMax;

    DebugGrapherBehaviour mGraphics;
    bool mGraphicsActive;

    /// <summary>
    /// Called with the running total and the sample count rather than an average, so the caller
    /// decides how to divide and format.
    /// </summary>
    Func<double, int, string> mValueStringFunc;

    public DebugGrapher( float xMin, float yMin, float xMax, float yMax, int numValues, Func<double, int, string> valueStringFunc ) {

        mValues = new List<double>(numValues);
        // Built as Vector2 and stored in Vector3 fields, so z is 0; only x and y are read, as
        // fractions of the screen.
        mMin = new Vector2(xMin, yMin);
        mMax = new Vector2(xMax, yMax);
        mNumValues = numValues;
        mRunningTotal = 0;
        // Sentinels chosen so the first AddValue replaces both.
        mRunningMin = double.MaxValue;
        mRunningMax = double.MinValue;
        mValueStringFunc = valueStringFunc;

        // Outside play mode no drawing object exists; the statistics are still kept and every
        // graphics call is skipped.
        if( Application.isPlaying ) {
            // make a game object for the graphics behaviour
            GameObject rendererGO = new GameObject( "DebugGrapher" );

            // add the behaviour
            mGraphics = rendererGO.AddComponent<DebugGrapherBehaviour>();
            mGraphicsActive = false;
            mGraphics.gameObject.SetActive(mGraphicsActive);
            // The drawing object starts hidden and only appears after Show(true).
            mGraphics.transform.position = new Vector3( 0, 0, -100f );
        }
    }

    public void SetColours( Color line1, Color line2, Color text, Color border ) {
        if( mGraphics != null ) {
            mGraphics.SetColours( line1, line2, text, border );
        }
    }

    public void ShutDown() {
        // Not null-checked. Outside play mode, or on a second call, this throws; after it runs,
        // AddValue throws because mValues is null. Hidden first, so the graph's OnGUI stops before
        // the delayed Destroy.
        Show(false);
        GameObject.Destroy(mGraphics.gameObject);
        mGraphics = null;

        mValues.Clear();
        mValues = null;
    }

    public void Show( bool active ) {
        if( mGraphics != null ) {
            if( mGraphicsActive != active ) {
                mGraphicsActive = active;
                mGraphics.gameObject.SetActive(mGraphicsActive);
            }
        }
    }

    public void AddValue( double value ) {
        mRunningTotal += value;
        mValues.Add(value);
        mRunningMax = Math.Max(mRunningMax, value);
        mRunningMin = Math.Min(mRunningMin, value);

        // When the window overflows, the oldest sample leaves; a full rescan happens only if it
        // was the current extreme. E.g. a 3-sample window holding 5, 9, 2 (total 16) gets 4: total
        // 20, then 5 is removed, giving 15 with max 9 and min 2 unchanged.
        if( mValues.Count > mNumValues ) {
            mRunningTotal -= mValues[0];
            double d = mValues[0];
            mValues.RemoveAt(0);
            // Exact equality is sound here because d is the very value that was stored and
            // compared when it was added.
            if( mRunningMax == d ) {
                mRunningMax = FindMax(mValues);
            }
            if( mRunningMin == d ) {
                mRunningMin = FindMin(mValues);
            }
        }
        if( mGraphics != null ) {
            mGraphics.SetData(this);
        }
    }

    /// <summary>
    /// Returns double.MaxValue for an empty list, e.g. when numValues is 0 and each sample is
    /// evicted straight away.
    /// </summary>
    static double FindMin( List<double> values ) {
        double min = double.MaxValue;
        for( int i = 0; i < values.Count; i++ ) {
            if( values[i] < min ) {
                min = values[i];
            }
        }
        return min;
    }

    static double FindMax( List<double> values ) {
        double max = double.MinValue;
        for( int i = 0; i < values.Count; i++ ) {
            if( values[i] > max ) {
                max = values[i];
            }
        }
        return max;
    }


    /// <summary>
    /// Passes the raw total and count to the formatter given to the constructor.
    /// </summary>
    public string AverageAsString {
        get {
            return mValueStringFunc( mRunningTotal, mValues.Count );
        }
    }

    public double Average {
        // With no samples this is 0/0, which in double arithmetic is NaN rather than an exception.
        get { return mRunningTotal / mValues.Count ; }
    }

    public double MaxValue {
        get { return mRunningMax; }
    }

    public double MinValue {
        get { return mRunningMin; }
    }

    /// <summary>
    /// Returns the live list, not a copy, so the behaviour sees later additions and evictions
    /// directly.
    /// </summary>
    public List<double> Values {
        get { return mValues; }
    }

    /// <summary>
    /// MinScreen and MaxScreen are fractions of the screen with y measured upward; the behaviour
    /// maps them both to world space and to GUI pixels.
    /// </summary>
    public Vector3 MinScreen {
        get { return mMin; }
    }

    public Vector3 MaxScreen {
        get { return mMax; }
    }
}
