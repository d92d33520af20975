// Stand-in for Spine.EventData (Spine runtime, spine-csharp): a named event of the skeleton.
namespace Spine
{
	public class EventData
	{
		public string name;

		public EventData(string name)
		{
			this.name = name;
		}
	}
}
