// Stand-in for Spine.SkeletonData (Spine runtime, spine-csharp): a skeleton's animations. The
// skeleton art is not here: every animation asked for exists, with no timelines and no length.
namespace Spine
{
	public class SkeletonData
	{
		public ExposedList<Animation> animations = new ExposedList<Animation>();

		public Animation FindAnimation(string animationName)
		{
			foreach (Animation animation in animations)
			{
				if (animation.name == animationName)
				{
					return animation;
				}
			}
			Animation blank = new Animation(animationName, new ExposedList<Timeline>(), 0f);
			animations.Add(blank);
			return blank;
		}
	}
}
