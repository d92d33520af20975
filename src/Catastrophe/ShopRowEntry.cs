/*
 * Base shop row holding the item container and all-purchased flag; ContstructRow is an empty hook.
 */
using UnityEngine;
using Quavarel;

namespace Catastrophe
{
    public class ShopRowEntry : KoBaseMonoBehaviour
    {
        public Transform container;
        public bool allPurchased = false;

        public virtual void ContstructRow(ShopCategoryEntry category)
        {

        }
    }
}
