// Stand-in for TextMesh Pro's TMP_Dropdown: a list of text options with a chosen value; Show builds
// the open list ("Dropdown List/Viewport/Content", one Toggle an option) and Hide removes it.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        public class DropdownEvent : UnityEvent<int> { }

        public TMP_Text captionText;
        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        [SerializeField] private int m_Value;

        public int value
        {
            get => m_Value;
            set
            {
                if (value == m_Value || options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(m_Value);
            }
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public void AddOptions(List<string> texts)
        {
            foreach (var t in texts) options.Add(new OptionData(t));
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            if (captionText != null)
                captionText.text = m_Value >= 0 && m_Value < options.Count ? options[m_Value].text : "";
        }

        /// <summary>
        /// TMP_Dropdown does nothing here when inactive or not interactable, and it clones its
        /// template and adds a blocker. This stub builds bare Toggle items whatever the state.
        /// </summary>
        public void Show()
        {
            if (transform.Find("Dropdown List") != null) return;
            var content = Child(Child(Child(transform, "Dropdown List"), "Viewport"), "Content");
            for (int i = 0; i < options.Count; i++)
                Child(content, "Item " + i + ": " + options[i].text).gameObject.AddComponent<Toggle>();
        }

        public void Hide()
        {
            var list = transform.Find("Dropdown List");
            if (list != null) Destroy(list.gameObject);
        }

        static Transform Child(Transform parent, string name)
        {
            var t = new GameObject(name).transform;
            t.SetParent(parent, false);
            return t;
        }
    }
}
