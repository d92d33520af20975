/*
 * Draws a DebugGrapher as a line graph inside a bordered box, with the formatted average as a
 * shadowed label on top. SetData stores the grapher and marks the graph dirty; on its first call
 * it maps the grapher's screen fractions onto a fixed world rectangle. Update redraws only when
 * dirty, building the border lazily on the first redraw, which also shrinks the plotting area
 * inward by two border widths. Colours are read only when the graph line (Start) and the border
 * (first redraw) are created, so SetColours must come before those.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugGrapherBehaviour : MonoBehaviour {

    LineRenderer mGraphLine;
    LineRenderer mBorderLine;

    public float graphWidth = 0.02f;
    public float borderWidth = 0.1f;

    DebugGrapher mDebugGrapher;
    bool mDirty = true;

    /// <summary>
    /// A fixed world rectangle for the whole screen; the mWorld* fields below hold the graph's own
    /// part of it.
    /// </summary>
    float worldMinX = -7.9f;
    float worldMaxX = 7.9f;
    float worldMinY = -4.8f;
    float worldMaxY = 5f;
    float mWorldMinX = -7.9f;
    float mWorldMaxX = 7.9f;
    float mWorldMinY = -4.8f;
    float mWorldMaxY = 5f;
    float zPos = -100f;
    /// <summary>
    /// The world rectangle is mapped only once, so later SetData calls keep the inward shrink
    /// applied by InitBorderLine.
    /// </summary>
    bool mSpaceSet = false;

    public int lengthOfLineRenderer = 20;
    /// <summary>
    /// -1 matches no real count, so the first redraw always sets positionCount.
    /// </summary>
    int mLastVertexCount = -1;

    Color c1, c2, c3;

    Color textCol;

    /// <summary>
    /// Start runs only once the object is first active, which DebugGrapher leaves to Show(true), so
    /// colours set before then reach this line.
    /// </summary>
    void Start() {
        mGraphLine = gameObject.AddComponent<LineRenderer>();
        mGraphLine.material = new Material(Shader.Find("Particles/Alpha Blended"));
        mGraphLine.startColor = c1;
        mGraphLine.endColor = c2;
        mGraphLine.startWidth = graphWidth;
        mGraphLine.endWidth = graphWidth;
        // Only an initial count; each redraw replaces it with the number of samples.
        mGraphLine.positionCount = lengthOfLineRenderer;
        mGraphLine.sortingLayerName = "DialogLayer3";
    }

    public void SetColours( Color line1, Color line2, Color text, Color border ) {
        c1 = line1;
        c2 = line2;
        c3 = border;
        textCol = text;
    }

    /// <summary>
    /// Called only from Update after SetData, so mWorld* already hold the mapped rectangle and
    /// mGraphLine exists to parent the border.
    /// </summary>
    void InitBorderLine() {
        GameObject borderGO = new GameObject("border");
        borderGO.transform.SetParent( mGraphLine.transform );

        mBorderLine = borderGO.AddComponent<LineRenderer>();
        mBorderLine.material = new Material(Shader.Find("Particles/Additive"));
        mBorderLine.startColor = c3;
        mBorderLine.endColor = c3;
        mBorderLine.startWidth = borderWidth;
        mBorderLine.endWidth = borderWidth;
        mBorderLine.sortingLayerName = "DialogLayer3";
        mBorderLine.positionCount = 9;

        // Two points per corner, offset by half and by one border width, give cut 45-degree
        // corners; inset by half the line width, the thick border stays inside the rectangle.
        Vector3 p0 = new Vector3( mWorldMinX + borderWidth*0.5f, mWorldMinY + borderWidth*1, zPos );
        Vector3 p1 = new Vector3( mWorldMinX + borderWidth*1, mWorldMinY + borderWidth*0.5f, zPos );
        Vector3 p2 = new Vector3( mWorldMaxX - borderWidth*1, mWorldMinY + borderWidth*0.5f, zPos );
        Vector3 p3 = new Vector3( mWorldMaxX - borderWidth*0.5f, mWorldMinY + borderWidth*1, zPos );
        Vector3 p4 = new Vector3( mWorldMaxX - borderWidth*0.5f, mWorldMaxY - borderWidth*1, zPos );
        Vector3 p5 = new Vector3( mWorldMaxX - borderWidth*1, mWorldMaxY - borderWidth*0.5f, zPos );
        Vector3 p6 = new Vector3( mWorldMinX + borderWidth*1, mWorldMaxY - borderWidth*0.5f, zPos );
        Vector3 p7 = new Vector3( mWorldMinX + borderWidth*0.5f, mWorldMaxY - borderWidth*1, zPos );

        mBorderLine.SetPosition( 0, p0 );
        mBorderLine.SetPosition( 1, p1 );
        mBorderLine.SetPosition( 2, p2 );
        mBorderLine.SetPosition( 3, p3 );
        mBorderLine.SetPosition( 4, p4 );
        mBorderLine.SetPosition( 5, p5 );
        mBorderLine.SetPosition( 6, p6 );
        mBorderLine.SetPosition( 7, p7 );
        // Repeating p0 as the ninth point closes the outline.
        mBorderLine.SetPosition( 8, p0 );

        // Runs once, since the border is built once; with borderWidth 0.1 each edge moves 0.2
        // inward so the data line clears the border.
        mWorldMinX += borderWidth*2;
        mWorldMinY += borderWidth*2;
        mWorldMaxX -= borderWidth*2;
        mWorldMaxY -= borderWidth*2;
    }
    void Update() {
        if( mDebugGrapher != null && mDirty ) {
            if( mGraphLine != null ) {
                if( mBorderLine == null ) {
                    // do this here as mat will have been setup by now
                    InitBorderLine();
                }
                // Cleared before drawing, so only the next SetData triggers another redraw.
                mDirty = false;
                int numVertices = mDebugGrapher.Values.Count;
                if( mLastVertexCount != numVertices ) {
                    mLastVertexCount = numVertices;
                    mGraphLine.positionCount = numVertices;
                }

                // All samples equal would make MaxValue - MinValue zero, so the line is drawn flat
                // across the middle instead of dividing by it.
                if( mDebugGrapher.MinValue == mDebugGrapher.MaxValue ) {
                    for( int i = 0 ; i < numVertices ; i++ ) {
                        // x uses i / numVertices, so the last point sits at (n-1)/n of the width,
                        // e.g. 95% with 20 samples.
                        float x = mWorldMinX + (mWorldMaxX - mWorldMinX) * i / numVertices;
                        float y = mWorldMinY + (mWorldMaxY - mWorldMinY) * 0.5f;
                        Vector3 pt = new Vector3( x, y, zPos );
                        mGraphLine.SetPosition( i, pt );
                    }
                } else {
                    double inverseDiff = 1.0 / ( mDebugGrapher.MaxValue - mDebugGrapher.MinValue );


                    for( int i = 0 ; i < numVertices ; i++ ) {
                        float x = mWorldMinX + (mWorldMaxX - mWorldMinX) * i / numVertices;
                        // Each sample is normalised so MinValue sits at the bottom and MaxValue at
                        // the top, e.g. with min 2 and max 10 a value of 6 lands halfway up.
                        float y = mWorldMinY + (mWorldMaxY - mWorldMinY) * (float) (inverseDiff * ( mDebugGrapher.Values[i] - mDebugGrapher.MinValue ) );
                        Vector3 pt = new Vector3( x, y, zPos );
                        mGraphLine.SetPosition( i, pt );
                    }
                }
            }
        }
    }

    public void OnGUI() {
        if( mDebugGrapher != null ) {
            GUIStyle style = new GUIStyle( GUI.skin.label );
            // Font size scales with the screen, one twentieth of its height.
            style.fontSize = Screen.height / 20;
            style.normal.textColor = Color.black;
            style.alignment = TextAnchor.MiddleCenter;
            // GUI rows count from the top, so the top edge is 1 - MaxScreen.y of the height, e.g.
            // 0.9 puts it 10% down.
            Rect rect = new Rect(   mDebugGrapher.MinScreen.x * Screen.width,
                                    Screen.height * (1f - mDebugGrapher.MaxScreen.y),
                                    ( mDebugGrapher.MaxScreen.x - mDebugGrapher.MinScreen.x ) * Screen.width,
                                    Screen.height * ( mDebugGrapher.MaxScreen.y - mDebugGrapher.MinScreen.y ) );

            // Drawn twice: first in black as a shadow, then in the text colour after moving the
            // rectangle's top-left corner by 2 px, which shifts the centred text up and left by
            // about 1 px.
            GUI.Label( rect, mDebugGrapher.AverageAsString, style );
            rect.min += new Vector2( -2f, -2f );
            style.normal.textColor = textCol;
            GUI.Label( rect, mDebugGrapher.AverageAsString, style );
        }
    }

    public void SetData( DebugGrapher debugGrapher ) {
        mDebugGrapher = debugGrapher;
        mDirty = true;

        if( !mSpaceSet ) {
            mSpaceSet = true;
            // Maps fractions onto the fixed rectangle, e.g. MinScreen.x 0.5 gives -7.9 + 15.8 *
            // 0.5 = 0.
            mWorldMinX = worldMinX + ( worldMaxX - worldMinX ) * debugGrapher.MinScreen.x;
            mWorldMinY = worldMinY + ( worldMaxY - worldMinY ) * debugGrapher.MinScreen.y;

            mWorldMaxX = worldMinX + ( worldMaxX - worldMinX ) * debugGrapher.MaxScreen.x;
            mWorldMaxY = worldMinY + ( worldMaxY - worldMinY ) * debugGrapher.MaxScreen.y;
        }
    }

}
