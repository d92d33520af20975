// Stand-in for UnityEngine.Behaviour (headless engine): a component that can be enabled or disabled.
using UnityEngine.Headless;

namespace UnityEngine
{
	public class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (this is MonoBehaviour b && gameObject != null && gameObject.mLive) Loop.RefreshBehaviour(b);
			}
		}
		public bool isActiveAndEnabled { get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy; } }
	}
}
