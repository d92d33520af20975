// Stand-in for Spine.Unity.SkeletonAnimation (Spine runtime, spine-unity): a skeleton component
// whose AnimationState advances each frame by the scaled frame time; it starts the animation set
// in _animationName, if any.
using System;
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonAnimation : SkeletonRenderer
	{
		[NonSerialized] public Spine.AnimationState state;
		public float timeScale = 1f;
		public bool loop;
		[SerializeField] protected string _animationName;

		/// <summary>The animation on track 0; null when the track is empty.</summary>
		public string AnimationName
		{
			get
			{
				TrackEntry entry = state == null ? null : state.GetCurrent(0);
				return entry == null ? null : entry.animation.name;
			}
		}

		public override void Initialize(bool overwrite)
		{
			if (skeleton != null && !overwrite)
			{
				return;
			}
			base.Initialize(overwrite);
			state = new Spine.AnimationState(new AnimationStateData(skeleton.Data));
			if (!string.IsNullOrEmpty(_animationName))
			{
				state.SetAnimation(0, _animationName, loop);
			}
		}

		public virtual void Update()
		{
			if (state != null)
			{
				state.Update(Time.deltaTime * timeScale);
				state.Apply(skeleton);
			}
		}
	}
}
