// Stand-in for Spine.AnimationState (Spine runtime 2.x, spine-csharp): plays animations on tracks,
// queues follow-ups and reports each end through the track entry's End event and its own; as in
// the 2.x runtime, a non-looping animation with nothing queued after it is cleared from its track
// when it ends.
namespace Spine
{
	public class AnimationState
	{
		public delegate void StartEndDelegate(AnimationState state, int trackIndex);
		public delegate void EventDelegate(AnimationState state, int trackIndex, Event e);

		public event StartEndDelegate End;
		public event EventDelegate Event;

		private readonly ExposedList<TrackEntry> mTracks = new ExposedList<TrackEntry>();

		public AnimationState(AnimationStateData data)
		{
			Data = data;
		}

		public AnimationStateData Data { get; private set; }

		public void ClearEventHandlers()
		{
			End = null;
			Event = null;
		}

		public TrackEntry GetCurrent(int trackIndex)
		{
			return trackIndex < mTracks.Count ? mTracks.Items[trackIndex] : null;
		}

		/// <summary>Replaces whatever the track plays (or has queued) with the animation.</summary>
		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			TrackEntry entry = NewEntry(animationName, loop);
			SetCurrent(trackIndex, entry);
			return entry;
		}

		/// <summary>
		/// Queues the animation after the track's last one. A delay of 0 or less starts it when the
		/// one before ends (less the mix time).
		/// </summary>
		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
		{
			TrackEntry entry = NewEntry(animationName, loop);
			TrackEntry last = GetCurrent(trackIndex);
			if (last == null)
			{
				SetCurrent(trackIndex, entry);
				return entry;
			}
			while (last.next != null)
			{
				last = last.next;
			}
			last.next = entry;
			entry.delay = delay > 0f ? delay : delay + last.endTime - Data.GetMix(last.animation, entry.animation);
			return entry;
		}

		private void ClearTrack(int trackIndex)
		{
			TrackEntry current = GetCurrent(trackIndex);
			if (current == null)
			{
				return;
			}
			mTracks.Items[trackIndex] = null;
			current.OnEnd(this, trackIndex);
			End?.Invoke(this, trackIndex);
		}

		/// <summary>Advances every track by delta seconds.</summary>
		public void Update(float delta)
		{
			for (int i = 0; i < mTracks.Count; i++)
			{
				TrackEntry current = mTracks.Items[i];
				if (current == null)
				{
					continue;
				}

				current.time += delta;
				if (current.next != null)
				{
					current.next.time = current.lastTime - current.next.delay;
					if (current.next.time >= 0f)
					{
						SetCurrent(i, current.next);
					}
				}
				else if (!current.loop && current.lastTime >= current.endTime)
				{
					ClearTrack(i);
				}
			}
		}

		/// <summary>Poses the skeleton at the tracks' times; the times reached become the tracks' last times.</summary>
		public void Apply(Skeleton skeleton)
		{
			for (int i = 0; i < mTracks.Count; i++)
			{
				TrackEntry current = mTracks.Items[i];
				if (current != null)
				{
					current.lastTime = current.time;
				}
			}
		}

		private TrackEntry NewEntry(string animationName, bool loop)
		{
			Animation animation = Data.skeletonData.FindAnimation(animationName);
			return new TrackEntry { animation = animation, loop = loop, endTime = animation.duration };
		}

		private void SetCurrent(int index, TrackEntry entry)
		{
			while (mTracks.Count <= index)
			{
				mTracks.Add(null);
			}
			TrackEntry current = mTracks.Items[index];
			if (current != null)
			{
				mTracks.Items[index] = null;
				current.OnEnd(this, index);
				End?.Invoke(this, index);
			}
			mTracks.Items[index] = entry;
		}
	}
}
