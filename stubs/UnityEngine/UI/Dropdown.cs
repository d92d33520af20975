// Stand-in for UnityEngine.UI.Dropdown (headless engine): options and the chosen index.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			[SerializeField] string m_Text;
			public OptionData() { }
			public OptionData(string text) { m_Text = text; }
			public string text { get { return m_Text; } set { m_Text = value; } }
		}

		[SerializeField] List<OptionData> m_Options = new List<OptionData>();
		[SerializeField] int m_Value;

		public List<OptionData> options { get { return m_Options; } set { m_Options = value; } }
		/// <summary>
		/// Only clamps and stores, unlike Unity, whose setter also refreshes the shown caption and
		/// fires onValueChanged.
		/// </summary>
		public int value { get { return m_Value; } set { m_Value = Math.Clamp(value, 0, Math.Max(0, m_Options.Count - 1)); } }
	}
}
