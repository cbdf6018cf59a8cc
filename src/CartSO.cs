/*
 * Asset data for a cart: deployed sprite, item cost, walkable tiles and light flag.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Cart", menuName = "Cart")]
public class CartSO : CodexElement
{
    public Sprite deployedCartArtwork;
    [Space]
    public ItemQuantityCombo[] cost;
    [Space]
    public TileSettings[] walkableTiles;
    public bool hasLight;
}
