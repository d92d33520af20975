using Quavarel.Managers;
using UnityEngine;

namespace Quavarel.UI
{
    /// <summary>
    /// Makes the stock UI motions. Fall: the entity slides between its resting place and a point
    /// fallDistance off towards the anchor's side, easing out.
    /// </summary>
    public class UIAnimationLab : KoSingletonManager<UIAnimationLab>
    {
        public enum Anchor
        {
            Top,
            Bottom
        }

        private class Fall : IUIAnimation
        {
            private readonly Transform mTarget;
            private readonly Vector3 mFrom;
            private readonly Vector3 mTo;
            private readonly float mDuration;

            public Fall(Transform target, Vector3 from, Vector3 to, float duration)
            {
                mTarget = target;
                mFrom = from;
                mTo = to;
                mDuration = duration;
            }

            public float Duration { get { return mDuration; } }

            public void Apply(float progress)
            {
                if (mTarget)
                {
                    float eased = 1f - (1f - progress) * (1f - progress);
                    mTarget.localPosition = Vector3.Lerp(mFrom, mTo, eased);
                }
            }
        }

        [SerializeField]
        private float fallDuration = 0.25f;
        [SerializeField]
        private float fallDistance = 1200f;

        /// <summary>Comes in from the anchor's side to where the entity is now.</summary>
        public IUIAnimation FallIn(Anchor from, UIEntityBase entity)
        {
            Vector3 rest = entity.transform.localPosition;
            return new Fall(entity.transform, rest + Offset(from), rest, fallDuration);
        }

        /// <summary>Leaves from where the entity is now towards the anchor's side.</summary>
        public IUIAnimation FallOut(Anchor to, UIEntityBase entity)
        {
            Vector3 rest = entity.transform.localPosition;
            return new Fall(entity.transform, rest, rest + Offset(to), fallDuration);
        }

        private Vector3 Offset(Anchor anchor)
        {
            return new Vector3(0f, anchor == Anchor.Top ? fallDistance : -fallDistance, 0f);
        }
    }
}
