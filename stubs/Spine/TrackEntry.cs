// Stand-in for Spine.TrackEntry (Spine runtime, spine-csharp): an animation playing (or queued) on a track.
namespace Spine
{
	public class TrackEntry
	{
		public Animation animation;
		internal TrackEntry next;
		internal bool loop;
		internal float delay, time, endTime;
		internal float lastTime = -1f;
	}
}
