/*
 * One selectable row in the apprentice order list. Set shows an order's title with its toggle
 * cleared and not directly clickable. AddOrderToApprenticeList flips the toggle and reports the
 * new state to the apprentice window, and pointer hover moves focus onto the row.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;

public class BlacksmithApprenticeButton : MonoBehaviour, IPointerEnterHandler
{
    private Quest linkedOrder;

    [SerializeField] private TextMeshProUGUI text;
    [SerializeField] private Toggle toggle;

    public void Set(Quest order)
    {
        this.linkedOrder = order;

        text.text = StringField.GetStringValue(linkedOrder.title);
        toggle.interactable = false;
        toggle.isOn = false;
    }

    public void AddOrderToApprenticeList()
    {
        toggle.isOn = !toggle.isOn;

        UIManager.Instance.BlacksmithApprenticeUI.AddOrderToTaskList(this.linkedOrder, toggle.isOn);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        EventSystem.current.SetSelectedGameObject(gameObject);
    }
}
