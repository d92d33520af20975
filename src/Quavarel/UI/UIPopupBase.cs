/*
 * Base for popups. When a UIAnimationLab singleton exists, it gives them default fall-in and
 * fall-out animations. Popups register for the back button by default, and each holds a list of
 * return values that callers read by index and type after the popup closes.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Quavarel.UI
{
    public class UIPopupBase : UIEntityBase, IUIPopup
    {
        private List<object> _returnValues = new List<object>();

        /// <summary>
        /// Writes are dropped once the popup is closed or closing, so a result set during closing
        /// can't replace the values callers will read.
        /// </summary>
        protected List<object> returnValues
        {
            get { return _returnValues; }
            set
            {
                if (!IsClosedOrClosing)
                {
                    _returnValues = value;
                }
            }
        }

        public virtual int ReturnValueCount { get { return returnValues.Count; } }

        public override void OnInitialize(object[] args)
        {
            base.OnInitialize(args);

            if (Managers.KoSingletonManager<UIAnimationLab>.Exists)
            {
                // The popup enters from the bottom anchor and leaves toward the top.
                inAnimation = Managers.KoSingletonManager<UIAnimationLab>.Get.FallIn(UIAnimationLab.Anchor.Bottom, this);
                outAnimation = Managers.KoSingletonManager<UIAnimationLab>.Get.FallOut(UIAnimationLab.Anchor.Top, this);
            }
            else
            {
                KoLogger.LogWarning("UI", "There is no UIAnimationLab in the scene so no default animations can be setup. Is this intentional?");
            }
        }

        /// <summary>
        /// Returns default(T) for an out-of-range index, which also logs an error, and silently for
        /// a stored value of another type. For example, a stored bool read as int yields 0.
        /// </summary>
        public virtual T GetReturnValue<T>(int index)
        {
            T retval = default(T);

            if (index >= 0 && index < returnValues.Count)
            {
                if (returnValues[index] is T)
                {
                    retval = (T)returnValues[index];
                }
            }
            else
            {
                Debug.LogErrorFormat("[UIPanelBase] GetReturnValue: Index {0} is out of bounds", index);
            }

            return retval;
        }

        /// <summary>
        /// Unlike the base entity, popups register for the back button by default.
        /// </summary>
        protected override void Reset()
        {
            shouldRegisterBackAction = true;
        }
    }
}
