using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Quavarel
{
    /// <summary>
    /// One page dot of a paged view: lit while its page shows, and reports a click on it.
    /// </summary>
    public class KoPip : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>Shown while the pip is enabled.</summary>
        [SerializeField] protected GameObject enabledIndicator;

        public event Action<KoPip> onClick;

        private bool mIsEnabled;

        public bool isEnabled
        {
            get { return mIsEnabled; }
            set
            {
                mIsEnabled = value;
                if (enabledIndicator != null)
                {
                    enabledIndicator.SetActive(value);
                }
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (onClick != null)
            {
                onClick(this);
            }
        }
    }
}
