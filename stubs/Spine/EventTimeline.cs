// Stand-in for Spine.EventTimeline (Spine runtime, spine-csharp): the events of an animation and their times.
namespace Spine
{
	public class EventTimeline : Timeline
	{
		/// <summary>frames[i] is the time of Events[i].</summary>
		public float[] frames;

		public EventTimeline(int frameCount)
		{
			frames = new float[frameCount];
			Events = new Event[frameCount];
		}

		public Event[] Events { get; private set; }
	}
}
