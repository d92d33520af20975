/*
 * Holds the renderers under a GameObject, inactive ones included; the array is refreshed only when
 * UpdateCache is called.
 */
using UnityEngine;

namespace Quavarel
{
	public class RendererCache
	{
	    Renderer[] mRenderers;
	    GameObject mGO;

	    public RendererCache ( GameObject go ) 
	    {
		mGO = go;
		UpdateCache();
	    }

	    public Renderer[] Renderers { get { return mRenderers; } }

	    public void UpdateCache ()
	    {
		mRenderers = mGO.GetComponentsInChildren<Renderer>(true);
	    }
	}
}
