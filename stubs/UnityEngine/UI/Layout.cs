// Stand-in for UnityEngine.UI layout components (headless engine): LayoutElement, LayoutGroup, GridLayoutGroup as plain data; LayoutRebuilder.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class LayoutElement : UIBehaviour
	{
		[SerializeField] float m_MinWidth = -1f, m_PreferredHeight = -1f, m_FlexibleHeight = -1f;
		public float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; } }
		public float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
		public float flexibleHeight { get { return m_FlexibleHeight; } set { m_FlexibleHeight = value; } }
	}

	public abstract class LayoutGroup : UIBehaviour
	{
		[SerializeField] protected TextAnchor m_ChildAlignment;
		public TextAnchor childAlignment { get { return m_ChildAlignment; } set { m_ChildAlignment = value; } }
	}

	public class GridLayoutGroup : LayoutGroup
	{
		[SerializeField] Vector2 m_CellSize = new Vector2(100f, 100f);
		public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
	}

	public static class LayoutRebuilder
	{
		/// <summary>No layout is computed headless (nothing is drawn); positions stay as set.</summary>
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
		public static void MarkLayoutForRebuild(RectTransform rect) { }
	}
}
