/*
 * Builds a sorting report for this object and its children when the inspector flag updateReport is
 * ticked. On the next Update the flag is cleared and layerReport is rebuilt. The report has three
 * sections, renderers, canvases and images, and each section lists name, sorting layer and order,
 * or a single "No …" line when empty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel
{
    public class LayerDebugger : KoBaseMonoBehaviour
    {
        /// <summary>
        /// Tick this in the inspector to request one rebuild of the report.
        /// </summary>
        public bool updateReport = false;
        public List<string> layerReport = new List<string>();

        private void Update()
        {
            if(updateReport == true)
            {
                // The flag is cleared first, so each tick produces exactly one rebuild.
                updateReport = false;
                // Old entries are discarded, so the list only shows the latest snapshot.
                layerReport.Clear();
                
                // Includes this object's own components as well as its children's, but only active
                // ones, since inactive objects are skipped by default.
                Renderer[] renderers = GetComponentsInChildren<Renderer>();
                if (renderers.Length > 0)
                {
                    foreach (var rend in renderers)
                    {
                        layerReport.Add(string.Format("Renderer {0} on layer {1}, {2}", rend.name, rend.sortingLayerName, rend.sortingOrder));
                    }
                }else{
                    layerReport.Add("No Renderer's");
                }

                Canvas[] canvases = GetComponentsInChildren<Canvas>();
                if (canvases.Length > 0)
                {
                    foreach (var aCanvas in canvases)
                    {
                        layerReport.Add(string.Format("Canvas {0} on layer {1}, {2}", aCanvas.name, aCanvas.sortingLayerName, aCanvas.sortingOrder));
                    }
                }else{
                    layerReport.Add("No Canvas's");
                }
                
                Image[] images = GetComponentsInChildren<Image>();
                if (images.Length > 0)
                {
                    foreach (var anImage in images)
                    {
                        // Images report the sorting layer and order of the canvas they render on,
                        // because images carry no sorting of their own.
                        layerReport.Add(string.Format("Image {0} on canvas {1} on layer {2}, {3}", anImage.name, anImage.canvas.name, anImage.canvas.sortingLayerName, anImage.canvas.sortingOrder));
                    }
                }else{
                    layerReport.Add("No Image's");
                }
            }
            
        }

    }
}
