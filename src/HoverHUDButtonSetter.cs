/*
 * Raises HUDManager.HoveringHUDElement on pointer enter and clears it on exit; all such elements
 * share that one static flag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HoverHUDButtonSetter : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public void OnPointerEnter(PointerEventData eventData)
    {
        HUDManager.HoveringHUDElement = true;
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        HUDManager.HoveringHUDElement = false;
    }
}
