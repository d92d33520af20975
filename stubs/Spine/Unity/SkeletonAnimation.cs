// Stand-in for Spine.Unity.SkeletonAnimation (Spine runtime, spine-unity): a skeleton component whose AnimationState
// advances each frame by the frame time.
using System;
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonAnimation : SkeletonRenderer
	{
		[NonSerialized] public Spine.AnimationState state;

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
		}

		public virtual void Update()
		{
			if (state != null)
			{
				state.Update(Time.deltaTime);
				state.Apply(skeleton);
			}
		}
	}
}
