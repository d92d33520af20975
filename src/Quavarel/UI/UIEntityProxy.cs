/*
 * Forwards Close and AnimateAndClose to the UIEntityBase on the same GameObject, so a screen can
 * be closed without a reference to its entity type. The entity is looked up lazily and cached, and
 * the calls do nothing when no entity is present.
 */
using UnityEngine;

namespace Quavarel.UI
{
    [DisallowMultipleComponent]
    public class UIEntityProxy : KoBaseMonoBehaviour
    {
        protected UIEntityBase entityBase;

        public UIEntityBase Entity
        {
            get
            {
                // Unity's overloaded bool check also treats a destroyed cached component as
                // missing, which triggers a fresh lookup.
                if (!entityBase)
                {
                    entityBase = GetComponent<UIEntityBase>();
                }
                return entityBase;
            }
        }

        protected override void OnDestroy()
        {
            entityBase = null;
            base.OnDestroy();
        }

        public void Close()
        {
            if (Entity)
            {
                Entity.Close();
            }
        }

        public void AnimateAndClose()
        {
            if (Entity)
            {
                Entity.AnimateAndClose();
            }
        }
    }
}
