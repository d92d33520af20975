/*
 * Holds the images, count text, cat object and outline of one merge slot, which PopupMerge fills
 * in.
 */
using UnityEngine;
using UnityEngine.UI;

using Quavarel;

namespace Catastrophe
{
	public class mergeCatEntry : KoBaseMonoBehaviour
	{
		public Image border;
		public Image bg;
		public Image face;
		public Image typeIcon;
		public Text useCount;
		public GameObject cat;
		public CircleOutline outline;
	}
}
