// Stand-in for the TextMesh Pro plug-in: texts hold their string and colour; the dropdown holds
// its options and value and raises onValueChanged. Nothing is laid out or drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        public string text = "";
        public float fontSize = 36f;
        public bool richText = true, enableWordWrapping = true;
        public int maxVisibleCharacters = 99999;
        public int firstVisibleCharacter;
        public float alpha { get => color.a; set => color.a = value; }
        public void SetText(string value) => text = value;
        /// <summary>
        /// Does nothing here; in TextMesh Pro it regenerates the text mesh and its character info
        /// at once.
        /// </summary>
        public void ForceMeshUpdate() { }
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public Sprite image;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        public TMP_Text captionText;
        int current;
        public int value
        {
            get => current;
            set
            {
                if (current == value) return;
                current = value;
                RefreshShownValue();
                onValueChanged.Invoke(value);
            }
        }
        public void SetValueWithoutNotify(int v) { current = v; RefreshShownValue(); }
        /// <summary>
        /// Only empties the list here, leaving the value and caption as they were; TextMesh Pro
        /// also resets the value and refreshes the caption.
        /// </summary>
        public void ClearOptions() => options.Clear();
        public void AddOptions(List<string> names) { foreach (string n in names) options.Add(new OptionData(n)); }
        public void AddOptions(List<OptionData> items) => options.AddRange(items);
        public void RefreshShownValue()
        {
            if (captionText != null && current >= 0 && current < options.Count) captionText.text = options[current].text;
        }
    }
}
