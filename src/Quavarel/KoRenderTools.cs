/*
 * Static helpers for Unity renderers and materials. They set the sorting layer and order on arrays
 * of renderers, set material properties only when the shader declares them, and swap shaders
 * across a GameObject hierarchy, returning the new materials. A null renderer array or a missing
 * property is logged as an error and does not throw.
 */
namespace Quavarel
{
    using System.Collections.Generic;
    using UnityEngine;

    public static class KoRenderTools
    {
        public static Vector4 CreateScreenSpaceClipBounds(float minX, float minY, float maxX, float maxY)
        {
            // Packs the bounds as x=minX, y=minY, z=maxX, w=maxY.
            return new Vector4(minX, minY, maxX, maxY);
        }

        public static void SetRenderLayerAndOrder(Renderer[] renderers, string sortingLayerName, int sortingOrder)
        {
            if (renderers == null)
            {
                Debug.LogError("Calling SetSpriteLayer with NULL renderers");
            }
            else
            {
                // The array itself is checked for null but its elements are not, so a null entry
                // throws at the assignment below.
                for (int i = 0; i < renderers.Length; i++)
                {
                    Renderer renderer = renderers[i];
                    renderer.sortingLayerName = sortingLayerName;
                    renderer.sortingOrder = sortingOrder;
                }
            }
        }

        public static void SetRenderOrder(Renderer[] renderers, int sortingOrder)
        {
            if (renderers == null)
            {
                // Logs the same text as SetRenderLayerAndOrder.
                Debug.LogError("Calling SetSpriteLayer with NULL renderers");
            }
            else
            {
                for (int i = 0; i < renderers.Length; i++)
                {
                    Renderer renderer = renderers[i];
                    renderer.sortingOrder = sortingOrder;
                }
            }
        }

        public static void CheckAndSetMatVector(Material mat, string propertyName, Vector4 newV)
        {
            // On a missing property the material is left unchanged and only an error is logged; a
            // null mat throws here.
            if (mat.HasProperty(propertyName))
            {
                mat.SetVector(propertyName, newV);
            }
            else
            {
                Debug.LogErrorFormat("mat does not have {0} property", new object[] { propertyName });
            }
        }

        public static void CheckAndSetMatInt(Material mat, string propertyName, int newI)
        {
            if (mat.HasProperty(propertyName))
            {
                mat.SetInt(propertyName, newI);
            }
            else
            {
                Debug.LogErrorFormat("mat does not have {0} property", new object[] { propertyName });
            }
        }

        public static List<Material> ReplaceShader(GameObject go, string shaderName)
        {
            List<Material> list = new List<Material>();
            // Loaded by path from a Resources folder; if it is not found, no renderer is touched
            // and the method returns null.
            Shader shader = Resources.Load<Shader>(shaderName);
            if (shader != null)
            {
                Renderer[] componentsInChildren = go.GetComponentsInChildren<Renderer>();
                foreach (Renderer renderer in componentsInChildren)
                {
                    // Only renderers whose material has a main texture are replaced, and the new
                    // material carries over just that texture, not any other property.
                    Texture mainTexture = renderer.material.mainTexture;
                    if (mainTexture != null)
                    {
                        Material item = new Material(shader);
                        item.mainTexture = mainTexture;
                        renderer.material = item;
                        list.Add(item);
                    }
                }
            }
            // Returns null rather than an empty list when nothing was replaced, so callers must
            // check for null.
            if (list != null && list.Count > 0)
            {
                return list;
            }
            return null;
        }

        public static List<Material> ReplaceSpriteShader(GameObject go, string shaderName)
        {
            List<Material> list = new List<Material>();
            Shader shader = Resources.Load<Shader>(shaderName);
            if (shader != null)
            {
                Renderer[] componentsInChildren = go.GetComponentsInChildren<Renderer>();
                for (int i = 0; i < componentsInChildren.Length; i++)
                {
                    Renderer renderer = componentsInChildren[i];
                    // Copies the renderer's current material so all of its properties survive, and
                    // then swaps only the shader; unlike ReplaceShader, every renderer is replaced
                    // whether or not it has a texture.
                    Material item = new Material(componentsInChildren[i].material);
                    item.shader = shader;
                    renderer.material = item;
                    list.Add(item);
                }
            }
            if (list != null && list.Count > 0)
            {
                return list;
            }
            return null;
        }
    }
}
