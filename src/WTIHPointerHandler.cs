/*
 * Makes mouse hover select this GameObject in the current EventSystem, so hovering and keyboard or
 * gamepad navigation lead to the same selection events.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class WTIHPointerHandler : MonoBehaviour, IPointerEnterHandler
{
    public void OnPointerEnter(PointerEventData eventData)
    {
        EventSystem.current.SetSelectedGameObject(gameObject);
    }
}
