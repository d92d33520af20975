// Stand-in for UnityEngine.UI.Selectable (headless engine): interactable state, gated by CanvasGroups above it as Unity does.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		[SerializeField] bool m_Interactable = true;
		[SerializeField] Graphic m_TargetGraphic;

		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public Graphic targetGraphic { get { return m_TargetGraphic; } set { m_TargetGraphic = value; } }
		public Image image { get { return m_TargetGraphic as Image; } set { m_TargetGraphic = value; } }

		/// <summary>Interactable, and no CanvasGroup above it (up to one ignoring its parents) forbids it.</summary>
		public virtual bool IsInteractable()
		{
			if (!m_Interactable) return false;
			for (Transform t = transform; t != null; t = t.parent)
				foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
				{
					if (g.enabled && !g.interactable) return false;
					if (g.enabled && g.ignoreParentGroups) return true;
				}
			return true;
		}

		/// <summary>Editor default when the component is added (the prefab loader sends Reset, as the editor does).</summary>
		protected virtual void Reset() { m_TargetGraphic = GetComponent<Graphic>(); }
	}
}
