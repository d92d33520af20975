// Stand-in for Spine.Event (Spine runtime, spine-csharp): an event keyed in an animation.
namespace Spine
{
	public class Event
	{
		public Event(EventData data)
		{
			Data = data;
		}

		public EventData Data { get; private set; }
	}
}
