/*
 * Shows a slider value in a Text using formatString; for example, with "N0", 1234.6 appears as
 * 1,235 under English culture.
 */
using UnityEngine;
using UnityEngine.UI;
using Quavarel;

public class SliderLabel : KoBaseMonoBehaviour
{
    public Text label;
    public string formatString = "N0";

    public void SetSliderValue(float value)
    {
        label.text = value.ToString(formatString);
    }
}
