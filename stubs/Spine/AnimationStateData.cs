// Stand-in for Spine.AnimationStateData (Spine runtime, spine-csharp): the skeleton data and the mix times between animations.
using System.Collections.Generic;

namespace Spine
{
	public class AnimationStateData
	{
		public SkeletonData skeletonData;
		private readonly Dictionary<KeyValuePair<string, string>, float> mMixes = new Dictionary<KeyValuePair<string, string>, float>();

		public AnimationStateData(SkeletonData skeletonData)
		{
			this.skeletonData = skeletonData;
		}

		public void SetMix(string fromName, string toName, float duration)
		{
			mMixes[new KeyValuePair<string, string>(fromName, toName)] = duration;
		}

		public float GetMix(Animation from, Animation to)
		{
			float duration;
			// A pair with no mix set gives 0 here; the Spine runtime returns its defaultMix
			// instead.
			return mMixes.TryGetValue(new KeyValuePair<string, string>(from.name, to.name), out duration) ? duration : 0f;
		}
	}
}
