// Stand-in for Spine.Skeleton (Spine runtime, spine-csharp): the posed skeleton. Without the
// skeleton art it has no bones to pose.
namespace Spine
{
	public class Skeleton
	{
		public Skeleton(SkeletonData data)
		{
			Data = data;
		}

		public SkeletonData Data { get; private set; }

		/// <summary>Puts every bone back in its setup pose; this skeleton has none.</summary>
		public void SetBonesToSetupPose()
		{
		}
	}
}
