/*
 * Adds clicking on pointer down, skipped when the button is already being clicked by submit and
 * skipping is enabled.
 */
namespace PixelCrushers.DialogueSystem
{
    using UnityEngine;
    using UnityEngine.EventSystems;

    public class WTIHUIButtonKeyTrigger : UIButtonKeyTrigger, IPointerDownHandler
    {
        public void OnPointerDown(PointerEventData eventData)
        {
            if (skipIfBeingClickedBySubmit && IsBeingClickedBySubmit()) return;
            Click();
        }
    }
} 
