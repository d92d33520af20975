// Stand-in for Spine.Unity.SkeletonRenderer (Spine runtime, spine-unity): the component that
// holds a skeleton. The skeleton art is not here, so its data is a blank SkeletonData and its
// atlas material a blank one.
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

		/// <summary>Builds the skeleton anew with its renderer, as when the component is added in the editor (a prefab is built).</summary>
		public virtual void Reset()
		{
			Initialize(true);
		}

		/// <summary>Builds the skeleton; overwrite rebuilds one that exists.</summary>
		public virtual void Initialize(bool overwrite)
		{
			if (skeleton != null && !overwrite)
			{
				return;
			}
			skeleton = new Skeleton(new SkeletonData());
			AttachRenderer();
		}

		/// <summary>As spine-unity, the skeleton draws through the object's MeshRenderer with its atlas material.</summary>
		void AttachRenderer()
		{
			MeshRenderer mesh = GetComponent<MeshRenderer>();
			if (mesh == null)
			{
				mesh = gameObject.AddComponent<MeshRenderer>();
			}
			if (mesh.sharedMaterial == null)
			{
				mesh.sharedMaterial = new Material(Shader.Find("Spine/Skeleton")) { name = name, mainTexture = new Texture2D { name = name } };
			}
		}
	}
}
