// Stand-in for Pixel Crushers' common UI: TextMeshPro text/input field wrappers, UIPanel, UIButtonKeyTrigger, UIUtility.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PixelCrushers
{
    // Wraps a TextMeshProUGUI; without one, keeps the text itself.
    [Serializable]
    public class UITextField
    {
        public TextMeshProUGUI textMeshProUGUI;
        private string m_text = string.Empty;

        public string text
        {
            get { return textMeshProUGUI != null ? textMeshProUGUI.text : m_text; }
            set
            {
                m_text = value;
                if (textMeshProUGUI != null) textMeshProUGUI.text = value;
            }
        }
    }

    // Wraps a TMP_InputField; without one, keeps the text itself.
    [Serializable]
    public class UIInputField
    {
        public TMP_InputField textMeshProInputField;
        private string m_text = string.Empty;

        public string text
        {
            get { return textMeshProInputField != null ? textMeshProInputField.text : m_text; }
            set
            {
                m_text = value;
                if (textMeshProInputField != null) textMeshProInputField.text = value;
            }
        }

        public GameObject gameObject => textMeshProInputField != null ? textMeshProInputField.gameObject : null;

        public void ActivateInputField()
        {
            if (textMeshProInputField != null) textMeshProInputField.ActivateInputField();
        }
    }

    // A panel that opens (activates, selects its first selectable) and closes (deactivates).
    public class UIPanel : MonoBehaviour
    {
        // While false, panels leave the current selection alone.
        public static bool monitorSelection = true;

        public GameObject firstSelected;

        public bool isOpen { get; private set; }

        protected virtual void Start() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }

        public virtual void Open()
        {
            gameObject.SetActive(true);
            isOpen = true;
            if (monitorSelection && firstSelected != null && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(firstSelected);
            }
        }

        public virtual void Close()
        {
            isOpen = false;
            gameObject.SetActive(false);
        }
    }

    // Clicks (submits) the Button on its GameObject when its input button (a registered input action) is pressed.
    public class UIButtonKeyTrigger : MonoBehaviour
    {
        // While false, no key trigger clicks.
        public static bool monitorInput = true;

        public string buttonName = string.Empty;
        public bool skipIfBeingClickedBySubmit = true;

        protected Selectable selectable;

        protected virtual void Awake()
        {
            selectable = GetComponent<Selectable>();
        }

        protected virtual void Update()
        {
            if (!monitorInput || !InputDeviceManager.IsButtonDown(buttonName)) return;
            if (skipIfBeingClickedBySubmit && IsBeingClickedBySubmit()) return;
            Click();
        }

        // True when this button is selected and the submit input is down, so the UI clicks it anyway.
        public virtual bool IsBeingClickedBySubmit()
        {
            return EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject
                && InputDeviceManager.IsButtonDown("Submit");
        }

        public virtual void Click()
        {
            if (selectable == null) selectable = GetComponent<Selectable>();
            if (selectable is ISubmitHandler submit) submit.OnSubmit(new BaseEventData(EventSystem.current));
        }
    }

    public static class UIUtility
    {
        public static void Select(Selectable selectable)
        {
            if (selectable == null || EventSystem.current == null) return;
            EventSystem.current.SetSelectedGameObject(selectable.gameObject);
        }
    }
}
