// Stand-in for Spine.Timeline (Spine runtime, spine-csharp): one keyed property of an animation.
namespace Spine
{
	public interface Timeline
	{
	}
}
