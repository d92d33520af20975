// Stand-in for UnityEngine.Renderer, MeshRenderer and LineRenderer (headless engine): plain data, nothing drawn.
namespace UnityEngine
{
	/// <summary>
	/// Lacks Unity's materials, bounds and isVisible; nothing here is ever drawn or culled.
	/// </summary>
	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material m_Material;
		[SerializeField] string m_SortingLayerName = "Default";
		[SerializeField] int m_SortingOrder;
		[System.NonSerialized] Material mInstance;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public Material sharedMaterial { get { return m_Material; } set { m_Material = value; mInstance = null; } }
		/// <summary>The first read makes this renderer's own copy of the shared material, as Unity.</summary>
		public Material material
		{
			get
			{
				if (mInstance == null && m_Material != null) { mInstance = new Material(m_Material); m_Material = mInstance; }
				return m_Material;
			}
			set { m_Material = mInstance = value; }
		}
		public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value; } }
		public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
	}

	public class MeshRenderer : Renderer { }

	/// <summary>
	/// Has no GetPosition, SetPositions or useWorldSpace, which Unity's LineRenderer has.
	/// </summary>
	public class LineRenderer : Renderer
	{
		[SerializeField] Vector3[] m_Positions = new Vector3[0];
		[SerializeField] Color m_StartColor = Color.white, m_EndColor = Color.white;
		[SerializeField] float m_StartWidth = 1f, m_EndWidth = 1f;

		public int positionCount
		{
			get { return m_Positions.Length; }
			set { System.Array.Resize(ref m_Positions, value); }
		}
		public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
		public Color startColor { get { return m_StartColor; } set { m_StartColor = value; } }
		public Color endColor { get { return m_EndColor; } set { m_EndColor = value; } }
		public float startWidth { get { return m_StartWidth; } set { m_StartWidth = value; } }
		public float endWidth { get { return m_EndWidth; } set { m_EndWidth = value; } }
	}
}
