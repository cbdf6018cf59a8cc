// Stand-in for TextMeshPro's input field: its text (limited, firing onValueChanged), focus taken when
// selected, and typed characters passed through the validator; and the validator base class.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_InputValidator : ScriptableObject
    {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }

    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] private string m_Text = "";
        public Graphic placeholder;
        public int characterLimit;
        public bool readOnly;
        public TMP_InputValidator inputValidator;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        internal bool focused;

        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (characterLimit > 0 && value.Length > characterLimit)
                    value = value.Substring(0, characterLimit);
                if (value == m_Text)
                    return;
                m_Text = value;
                onValueChanged.Invoke(value);
            }
        }

        public void ActivateInputField() => focused = Usable;

        public override void OnSelect(BaseEventData eventData) => ActivateInputField();

        public override void OnDeselect(BaseEventData eventData) => focused = false;

        // A character typed at the end; with a validator, the validator inserts it (0 rejects it).
        internal void Type(char ch)
        {
            if (readOnly || (characterLimit > 0 && m_Text.Length >= characterLimit))
                return;
            string t = m_Text + ch;
            int pos = m_Text.Length;
            if (inputValidator != null)
            {
                t = m_Text;
                if (inputValidator.Validate(ref t, ref pos, ch) == 0)
                    return;
            }
            text = t;
        }
    }
}
