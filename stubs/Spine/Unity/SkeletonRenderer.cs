// Stand-in for Spine.Unity.SkeletonRenderer (Spine runtime, spine-unity): the component that
// holds a skeleton. The skeleton art is not here, so its data is a blank SkeletonData.
using System;
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonRenderer : MonoBehaviour
	{
		[NonSerialized] public Skeleton skeleton;

		public virtual void Awake()
		{
			Initialize(false);
		}

		/// <summary>Builds the skeleton; overwrite rebuilds one that exists.</summary>
		public virtual void Initialize(bool overwrite)
		{
			if (skeleton != null && !overwrite)
			{
				return;
			}
			skeleton = new Skeleton(new SkeletonData());
		}
	}
}
