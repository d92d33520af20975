using System;
using UnityEngine;

namespace Quavarel.UI
{
    /// <summary>
    /// Plays one IUIAnimation over time at a speed; a UIManager steps it every frame and calls
    /// onComplete once it has reached its end.
    /// </summary>
    public class UIAnimator
    {
        private readonly IUIAnimation mAnimation;
        private float mTime;

        public float speed = 1f;
        public Action onComplete;

        public UIAnimator(IUIAnimation animation)
        {
            mAnimation = animation;
        }

        /// <summary>
        /// Advances by deltaTime seconds (times speed) and applies the animation; true once done.
        /// </summary>
        public bool Step(float deltaTime)
        {
            mTime += deltaTime * speed;
            float progress = mAnimation.Duration > 0f ? Mathf.Clamp01(mTime / mAnimation.Duration) : 1f;
            mAnimation.Apply(progress);
            return progress >= 1f;
        }

        public void Complete()
        {
            if (onComplete != null)
            {
                onComplete();
            }
        }
    }
}
