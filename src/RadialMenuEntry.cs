/*
 * Drives one button in the radial item menu. SetEntry fills in its sprite, name, quality colour
 * and durability bar from the linked item, or shows the empty-slot look for a null item.
 * Selection, whether from a controller or from a pointer hovering over it, enlarges the entry and
 * reveals its details panel through a tween. Deselection shrinks it again and plays the parent
 * window's highlight sound.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RadialMenuEntry : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler
{
    [SerializeField] private Image backgroundImage;
    [SerializeField] private Image itemImage;

    [Space]
    [SerializeField] private GameObject itemDetails;

    [SerializeField] private TextMeshProUGUI itemName;

    [SerializeField] private Image durabilityBarFill;

    [Space]
    [SerializeField] private float blownUpScale = 1.2f;
    [SerializeField] private float timeToBlowUp = 0.3f;

    [Space]
    [SerializeField] private Sprite nullEntryImage;

    private ItemObject linkedItem;

    private Sequence tweenAnimation;

    private RadialItemSelectorWindow parent;

    /// <summary>
    /// Assigned only in SetEntry, so RadialButton is null until SetEntry has run.
    /// </summary>
    private Button radialButton;

    public ItemObject LinkedItem => linkedItem;

    public Button RadialButton => radialButton;

    public void SetEntry(RadialItemSelectorWindow parent, ItemObject item)
    {
        linkedItem = item;
        this.parent = parent;

        radialButton = GetComponent<Button>();

        itemImage.sprite = item == null ? nullEntryImage : item.itemSO.artwork;
        itemName.text = item == null ?  "" : item.itemSO.objectName;
        itemName.gameObject.SetActive(item != null);

        // Items that do not track durability keep the default slot colour. The others are normal
        // at quality 0, bad when quality is negative and good when it is positive.
        Color c = UIManager.Instance.StorageUI.defaultSlotColor;

        if (item != null && item.itemSO.IsDurabilityCentric())
        {
            c = UIManager.Instance.StorageUI.normalQualitySlotColor;

            if (item.qualityIndex != 0)
            {
                c = item.qualityIndex < 0 ? UIManager.Instance.StorageUI.badQualitySlotColor : UIManager.Instance.StorageUI.goodQualitySlotColor;
            }

            // The bar's parent object is shown or hidden, not the fill image itself.
            durabilityBarFill.transform.parent.gameObject.SetActive(true);

            durabilityBarFill.fillAmount = item.durability / item.itemSO.baseDurability;
        }
        else
        {
            durabilityBarFill.transform.parent.gameObject.SetActive(false);
        }

        backgroundImage.color = c;
    }

    public void OnSelect(BaseEventData eventData)
    {
        AnimateSelection(true);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        AnimateSelection(false);
        // The highlight sound plays when focus leaves an entry.
        FMODUnity.RuntimeManager.PlayOneShot(parent.OnHighlightedSFX);
    }

    private void AnimateSelection(bool selected)
    {
        // Killing the running sequence drops its OnComplete, so a deselect that is cut short does
        // not later hide the details of a selected entry.
        if(tweenAnimation != null)
        {
            tweenAnimation.Kill();
        }

        float finalScale = selected ? blownUpScale : 1f;

        // The panel is switched on before it grows; it is switched off only after the shrink has
        // finished.
        if(selected)
            itemDetails.SetActive(selected);

        tweenAnimation = DOTween.Sequence();

        tweenAnimation.Insert(0, itemImage.transform.parent.DOScale(finalScale, timeToBlowUp));

        tweenAnimation.Insert(0, (itemDetails.transform as RectTransform).DOScale(selected ? 1 : 0, timeToBlowUp));

        tweenAnimation.OnComplete(() =>
        {
            if(!selected)
                itemDetails.SetActive(false);
        });
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Hovering moves EventSystem selection here, so mouse and controller share the OnSelect
        // path.
        EventSystem.current.SetSelectedGameObject(gameObject);
    }
}
