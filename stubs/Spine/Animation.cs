// Stand-in for Spine.Animation (Spine runtime, spine-csharp): a named animation, its length and timelines.
namespace Spine
{
	public class Animation
	{
		public string name;
		public float duration;

		public Animation(string name, ExposedList<Timeline> timelines, float duration)
		{
			this.name = name;
			this.duration = duration;
			Timelines = timelines;
		}

		public ExposedList<Timeline> Timelines { get; private set; }
	}
}
