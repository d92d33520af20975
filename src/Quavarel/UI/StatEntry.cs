/*
 * Fills one stat line's labels and hides the parts it doesn't need. Any label or divider left
 * unassigned is skipped.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel.UI
{
    /// <summary>
    /// One line of a stats popup: a name, its value and an optional note.
    /// </summary>
    public class StatEntry : MonoBehaviour
    {
        [SerializeField] protected Text titleLabel;
        [SerializeField] protected Text valueLabel;
        [SerializeField] protected Text noteLabel;
        [SerializeField] protected GameObject divider;

        public void SetInformation(string title, string value, string note, bool showDivider)
        {
            if (titleLabel)
            {
                titleLabel.text = title;
            }
            if (valueLabel)
            {
                valueLabel.text = value;
            }
            if (noteLabel)
            {
                noteLabel.text = note;
                // The note text is still assigned, but its object is shown only when the note is
                // neither null nor empty.
                noteLabel.gameObject.SetActive(!string.IsNullOrEmpty(note));
            }
            if (divider)
            {
                divider.SetActive(showDivider);
            }
        }
    }
}
