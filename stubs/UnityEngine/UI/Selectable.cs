// Stand-in for uGUI's selectables: interactable state, navigation kept as set, selection through the
// event system, and the button, toggle and slider that answer clicks, submits and value changes.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct Navigation
    {
        public enum Mode { None, Horizontal, Automatic, Explicit }

        public Mode mode;
        public Selectable selectOnUp, selectOnDown, selectOnLeft, selectOnRight;
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] private Navigation m_Navigation = new Navigation { mode = Navigation.Mode.Automatic };
        [SerializeField] private bool m_Interactable = true;

        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }

        // A selectable made non-interactable while selected loses the selection.
        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value)
                    return;
                m_Interactable = value;
                EventSystem es = EventSystem.current;
                if (!value && es != null && es.currentSelectedGameObject == gameObject)
                    es.SetSelectedGameObject(null);
            }
        }

        // Non-interactable also when a CanvasGroup on it or above it is.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
                return false;
            // Every CanvasGroup up the hierarchy counts in this stub; Unity stops at a group whose
            // ignoreParentGroups is set, so groups above that one do not block interaction there.
            foreach (CanvasGroup g in GetComponentsInParent<CanvasGroup>())
                if (!g.interactable)
                    return false;
            return true;
        }

        internal bool Usable => isActiveAndEnabled && IsInteractable();

        public virtual void Select()
        {
            EventSystem es = EventSystem.current;
            if (es != null && !es.selecting)
                es.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// Empty in this stub, as is OnDeselect; Unity's versions record whether the selectable is
        /// selected and run its colour or sprite transition.
        /// </summary>
        public virtual void OnSelect(BaseEventData eventData) { }

        public virtual void OnDeselect(BaseEventData eventData) { }

        // Pressing the pointer on it selects it, as a mouse press does.
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            EventSystem es = EventSystem.current;
            // No mouse-button check here, while Unity's OnPointerDown ignores every button but the
            // left one.
            if (IsInteractable() && m_Navigation.mode != Navigation.Mode.None && es != null)
                es.SetSelectedGameObject(gameObject, eventData);
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        private void Press()
        {
            if (Usable)
                onClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData) => Press();

        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value)
                    return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        private void Flip()
        {
            if (Usable)
                isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData) => Flip();

        public virtual void OnSubmit(BaseEventData eventData) => Flip();
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MinValue, m_MaxValue = 1f, m_Value;
        [SerializeField] private bool m_WholeNumbers;
        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value); } }
        public float value { get => m_Value; set => Set(value); }

        // Clamped to [minValue, maxValue] (rounded with wholeNumbers); a change fires onValueChanged.
        private void Set(float v)
        {
            v = Mathf.Clamp(v, m_MinValue, m_MaxValue);
            if (m_WholeNumbers)
                v = Mathf.Round(v);
            if (v == m_Value)
                return;
            m_Value = v;
            onValueChanged.Invoke(v);
        }
    }
}
