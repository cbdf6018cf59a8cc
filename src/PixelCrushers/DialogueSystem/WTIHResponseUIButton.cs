/*
 * Plays FMOD sounds when a response is clicked or becomes current. The selectedArrow object is
 * shown only while the button is selected. Hovering with the pointer moves the event-system
 * selection onto the button, so mouse and keyboard highlight it the same way.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PixelCrushers.DialogueSystem
{
    public class WTIHResponseUIButton : StandardUIResponseButton, IDeselectHandler, IPointerEnterHandler
    {
        [SerializeField] private GameObject selectedArrow;

        public override void OnClick()
        {
            base.OnClick();
            RuntimeManager.PlayOneShot("event:/UI/Talk/Talk Select");
        }

        protected override void SetCurrentResponse()
        {
            base.SetCurrentResponse();
            RuntimeManager.PlayOneShot("event:/UI/Talk/Talk Move Slider");
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            selectedArrow.SetActive(true);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            selectedArrow.SetActive(false);
        }
        public void OnPointerEnter(PointerEventData eventData)
        {
            // The event system sends select to this button and deselect to the previous one, which
            // moves the arrow.
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }
}
