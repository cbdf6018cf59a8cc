/*
 * A quantity selector that shows the chosen quantity and its total price in separate texts,
 * whereas the base shows only the price.
 */
using TMPro;
using UnityEngine;

public class SelectorItemQuantity : SelectorSimpleQuantity
{
    [Header("Item Quantity Selection")]
    [SerializeField] private TextMeshProUGUI price;

    protected override void UpdateUI()
    {
        quantityText.text = currentQuantity.ToString() + "";
        price.text = currentPrice.ToString() + "";
    }
}
