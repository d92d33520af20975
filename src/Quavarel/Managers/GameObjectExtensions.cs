using UnityEngine;

namespace Quavarel.Managers
{
    public static class GameObjectExtensions
    {
        /// <summary>
        /// Puts every renderer of the object and its children (active or not) on a sorting layer.
        /// </summary>
        public static void SetSpriteLayer(this GameObject gameObject, string sortingLayerName)
        {
            foreach (Renderer renderer in gameObject.GetComponentsInChildren<Renderer>(true))
            {
                renderer.sortingLayerName = sortingLayerName;
            }
        }
    }
}
