using System;
using System.Collections.Generic;
using Quavarel.Utils;
using UnityEngine;

namespace Quavarel.Managers
{
    /// <summary>
    /// The debug menu: labels, general buttons and multi-select buttons that the game adds, drawn
    /// as an on-screen list that the "Debug" button opens and closes. A general button's action may
    /// return a new text for the button (null keeps the text).
    /// </summary>
    public class DebugManager : KoSingletonManager<DebugManager>
    {
        /// <summary>
        /// The damage the last cat card showed, for the deploy-time damage check (-1 = none shown).
        /// </summary>
        public static int DamageValueOnCard = -1;

        private class MultiSelect
        {
            public string text;
            public List<string> options;
            public Action<string> onSelect;
        }

        #region Fields
        private List<KeyValuePair<string, Func<string>>> mGeneralButtons = new List<KeyValuePair<string, Func<string>>>();
        private List<MultiSelect> mMultiSelects = new List<MultiSelect>();
        private SortedDictionary<string, string> mLabels = new SortedDictionary<string, string>();
        private bool mOpen;
        #endregion

        public void AddGeneralButton(string buttonText, Func<string> action)
        {
            mGeneralButtons.Add(new KeyValuePair<string, Func<string>>(buttonText, action));
        }

        public void AddGeneralButton(string buttonText, Action action)
        {
            AddGeneralButton(buttonText, () => { action(); return null; });
        }

        /// <summary>
        /// Renames the first button with oldText; false if there is none.
        /// </summary>
        public bool RenameGeneralButtonText(string oldText, string newText)
        {
            int index = mGeneralButtons.FindIndex(b => b.Key == oldText);
            if (index < 0)
            {
                return false;
            }
            mGeneralButtons[index] = new KeyValuePair<string, Func<string>>(newText, mGeneralButtons[index].Value);
            return true;
        }

        /// <summary>
        /// Options to pick one of; with addRandomOption a "Random" choice comes first.
        /// </summary>
        public void AddMultiSelectButton(string buttonText, List<string> options, Action<string> onSelect, bool addRandomOption)
        {
            List<string> choices = new List<string>(options);
            if (addRandomOption && !choices.Contains("Random"))
            {
                choices.Insert(0, "Random");
            }
            mMultiSelects.Add(new MultiSelect { text = buttonText, options = choices, onSelect = onSelect });
        }

        public void SetLabel(string name, string value)
        {
            mLabels[name] = value;
        }

        /// <summary>
        /// Restarts the game through the reset scene.
        /// </summary>
        public void CloseGame()
        {
            KoSceneTools.LoadScene("Cobble");
        }

        private void OnGUI()
        {
            if (GUILayout.Button(mOpen ? "Close Debug" : "Debug"))
            {
                mOpen = !mOpen;
            }
            if (!mOpen)
            {
                return;
            }
            foreach (KeyValuePair<string, string> label in mLabels)
            {
                GUILayout.Label(label.Key + ": " + label.Value);
            }
            for (int i = 0; i < mGeneralButtons.Count; i++)
            {
                if (GUILayout.Button(mGeneralButtons[i].Key))
                {
                    string newText = mGeneralButtons[i].Value();
                    if (newText != null)
                    {
                        RenameGeneralButtonText(mGeneralButtons[i].Key, newText);
                    }
                }
            }
            foreach (MultiSelect multiSelect in mMultiSelects)
            {
                GUILayout.Label(multiSelect.text);
                foreach (string option in multiSelect.options)
                {
                    if (GUILayout.Button(option))
                    {
                        multiSelect.onSelect(option);
                    }
                }
            }
        }
    }
}
