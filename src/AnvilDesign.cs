/*
 * Editor-created data asset describing one anvil recipe: the mold, the final shape size, the
 * modifier, a difficulty from 0 to 4, the ingredients it consumes and the item it produces.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Anvil Design", menuName = "Anvil Design")]
public class AnvilDesign : CodexElement
{
    public enum MoldType
    {
        Iron, Steel, Damascus, Glass, Ammolite, Obsidian, Adamas, NONE
    }

    public enum AnvilModifier
    {
        Straight, Bent, SharpenedBent
    }

    [Header("Anvil Design")]
    public MoldType mold;
    public Vector2Int finalShapeSize;
    public AnvilModifier modifier;
    [Range(0, 4)] public int difficulty;

    [Space]
    public ItemQuantityCombo[] recipe;
    public ItemQuantityCombo itemResult;

    
}
