using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RequiredItemSlot : MonoBehaviour
{
    [SerializeField] private Image itemImage;
    [SerializeField] private TextMeshProUGUI countText;

    /// <summary>
    /// Values are cached so later calls can pass only selectedQuantity. A negative count or a
    /// non-positive required quantity keeps the previous value.
    /// </summary>
    private int lastCountShown = 0;
    private int lastRequiredQuantity = 1;

    public void SetSlot(int selectedQuantity, Sprite itemSprite = null, int countInPlayerInventory = -1, int requiredQuantity = -1)
    {
        if(countInPlayerInventory >= 0) { lastCountShown = countInPlayerInventory; }
        if(requiredQuantity > 0) { lastRequiredQuantity = requiredQuantity; }
        if(null != itemSprite) { itemImage.sprite = itemSprite; }

        // The need is per craft times crafts: 3 per craft with 2 selected needs 6, so "5/6" is
        // shown in red.
        int selectQuant = lastRequiredQuantity * selectedQuantity;
        countText.color = (lastCountShown >= selectQuant) ? Color.white : Color.red;
        countText.text = lastCountShown.ToString() + "/" + selectQuant.ToString();
    }
}
