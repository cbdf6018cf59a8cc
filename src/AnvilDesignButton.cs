/*
 * List entry for one anvil design. SetButton binds a design and shows its name and result artwork,
 * and UI selection events report the entry to the active crafting station and recolor its label.
 */
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AnvilDesignButton : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    [SerializeField] private TextMeshProUGUI designName;
    [SerializeField] private Color unselectedTextColor;
    [SerializeField] private Image itemImage;

    [Space]
    [SerializeField] private EventReference onSelectSFX;

    private AnvilDesign linkedDesign;
    public AnvilDesign LinkedDesign => linkedDesign;

    public void SetButton(AnvilDesign design)
    {
        linkedDesign = design;
        designName.text = design.objectName;
        // The sprite comes from the design's result item, so that item must be set.
        itemImage.sprite = design.itemResult.item.artwork;
    }

    public void OnSelect(BaseEventData eventData)
    {
        UIManager.Instance.CraftingUI.ActiveStationUI.SelectItem(gameObject, false, false);
        designName.color = Color.white;

        // The select sound plays only once the station UI reports that setup was performed.
        if (UIManager.Instance.CraftingUI.ActiveStationUI.PerformedSetup() && !onSelectSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(onSelectSFX);
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        designName.color = unselectedTextColor;
    }
}
