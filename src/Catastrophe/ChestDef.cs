/*
 * Serializable pairing of a chest's root object with the image whose fill shows how full it is.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
    [System.Serializable]
    public class ChestDef
    {
        public GameObject chestRoot;
        public Image chestSlider;
    }
}
