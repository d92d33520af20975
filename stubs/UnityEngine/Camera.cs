// Stand-in for UnityEngine.Camera (headless engine): an orthographic camera; screen/world conversions as plain arithmetic, nothing rendered.
using System.Linq;
using UnityEngine.Headless;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		[SerializeField] float m_OrthographicSize = 5f;

		/// <summary>The first enabled camera on an active object tagged "MainCamera" or named "Main Camera".</summary>
		public static Camera main
		{
			get
			{
				return Loop.AllLiveObjects().Where(go => go.activeInHierarchy && (go.tag == "MainCamera" || go.name == "Main Camera"))
					.Select(go => go.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
			}
		}

		public float aspect { get { return (float)Screen.width / Screen.height; } }
		public RenderTexture targetTexture { get; set; }
		int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		/// <summary>Nothing is drawn headless.</summary>
		public void Render() { }

		float UnitsPerPixel { get { return 2f * m_OrthographicSize / pixelHeight; } }
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector3 c = transform.position;
			float u = UnitsPerPixel;
			return new Vector3(c.x + (position.x - pixelWidth / 2f) * u, c.y + (position.y - pixelHeight / 2f) * u, c.z + position.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 c = transform.position;
			float u = UnitsPerPixel;
			return new Vector3((position.x - c.x) / u + pixelWidth / 2f, (position.y - c.y) / u + pixelHeight / 2f, position.z - c.z);
		}
	}
}
