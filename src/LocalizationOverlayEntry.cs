/*
 * Editor row for one language overlay entry: Data packs the language dropdown, key and value into
 * a LanguageOverlayData, and setting Data fills the controls back from one.
 */
using UnityEngine;
using UnityEngine.UI;
using Quavarel;
using Quavarel.Utils;
using Quavarel.Extensions;

public class LocalizationOverlayEntry : KoBaseMonoBehaviour, IOverlayEntry
{
	[SerializeField]
	protected InputField keyInput;

	[SerializeField]
	protected InputField valueInput;

	[SerializeField]
	protected Dropdown languageInput;

	/// <summary>
	/// Valid only when both key and value are non-empty; the language is not checked.
	/// </summary>
	public bool IsValid  
	{
		get
		{
			bool result = true;
			result &= !string.IsNullOrEmpty(this.keyInput.text);
			result &= !string.IsNullOrEmpty(this.valueInput.text);
			return result;
		}
	}

	public object Data
	{
		get
		{
			return new Quavarel.Managers.LanguageOverlayData()
			{
				language = languageInput.GetValue(),
				key = keyInput.text,
				value = valueInput.text
			};
		}

		// A value that is not LanguageOverlayData, including null, is ignored and the controls
		// keep their contents.
		set
		{
			Quavarel.Managers.LanguageOverlayData data = value as Quavarel.Managers.LanguageOverlayData;
			if (data != null)
			{
				keyInput.text = data.key;
				valueInput.text = data.value;
				languageInput.SetValue(data.language);
			}
		}
	}
}
