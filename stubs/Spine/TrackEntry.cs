// Stand-in for Spine.TrackEntry (Spine runtime, spine-csharp): an animation playing (or queued) on a track; its End event fires when it stops playing.
namespace Spine
{
	public class TrackEntry
	{
		public Animation animation;
		internal TrackEntry next;
		internal bool loop;
		internal float delay, time, endTime;
		internal float lastTime = -1f;

		public event AnimationState.StartEndDelegate End;

		internal void OnEnd(AnimationState state, int index)
		{
			End?.Invoke(state, index);
		}
	}
}
