// Stand-in for UnityEngine.UI.InputField (headless engine): setting text updates its label; HeadlessEngine.Type types into it.
namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		[SerializeField] protected Text m_TextComponent;
		[SerializeField] protected string m_Text = "";

		public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; } }
		public string text
		{
			get { return m_Text; }
			set
			{
				m_Text = value ?? "";
				if (m_TextComponent != null) m_TextComponent.text = m_Text;
			}
		}
	}
}
