// Stand-in for TextMeshPro's TMPro.TMP_InputField (plain, headless): no keyboard; Host.Type sets the text, and setting the text raises onValueChanged.
using System;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        private string m_Text = "";

        public TMP_Text textComponent { get; set; }

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        public string text
        {
            get { return m_Text; }
            set
            {
                var newText = value ?? "";
                if (newText == m_Text) return;
                m_Text = newText;
                if (textComponent != null) textComponent.text = newText;
                onValueChanged.Invoke(newText);
            }
        }

        /// <summary>
        /// Does nothing in this stub, unlike TextMeshPro, where it ends editing of the field.
        /// </summary>
        public void DeactivateInputField(bool clearSelection = false)
        {
        }
    }
}
