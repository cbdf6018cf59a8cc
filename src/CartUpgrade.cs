/*
 * Asset data for a cart upgrade: its material cost and a text condition.
 */
using UnityEngine;
[CreateAssetMenu(fileName = "New Cart Upgrade", menuName = "Building/Cart Upgrade")]
public class CartUpgrade : CodexElement
{
    public MaterialCost upgradeCost;
    [TextArea] public string requiredCondition = "";
}
