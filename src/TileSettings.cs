/*
 * Asset holding the settings for one group of tiles: reveal and camping flags, biome, one
 * interaction kind, energy cost, Lua strings, scene and portal links, and terraforming
 * requirements and rewards. TilesAction loads one such asset by resource path and picks a random
 * entry from its tiles.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu(fileName = "New Tile Setting", menuName ="World Map/Tile Setting")]
public class TileSettings : ScriptableObject
{
    public enum Biome
    {
        FOREST, SWAMP, VALLEY, PLAIN, FARM, DESERT, BEACH, WATER, SNOW, WALL, SORROWVALLEY, TROPICAL
    }

    /// <summary>
    /// Not marked as Flags, so each asset holds exactly one interaction kind.
    /// </summary>
    public enum InteractionFlags { NONE, TERRAFORM, VISIT, TRAP, PORTAL, DONTUSE, NPC }

    public bool isInitiallyRevealed;
    public bool authorizeCamp = true;

    [Space]

    public TileBase[] tiles;

    [Header("Interaction Settings")]
    public Biome tileBiome;
    public InteractionFlags interactions;

    /// <summary>
    /// Defaults to half a unit of energy. The value is only stored here.
    /// </summary>
    public float energyToSpend = 0.5f;

    public bool authorizeLanding;

    [TextArea()]
    public string trapToTrigger;

    [TextArea()]
    public string luaCondition;

    // Settings for Visiting a tile
    public SceneHandler.Scene linkedScene;
    public Vector3Int[] linkedPortals;

    // Settings for Terraforming a tile
    [Space]
    public Item.ItemType itemRequiredToTerraform;
    public bool requiresEnchantedItem;
    public Vector3Int[] requiredPosPerBase;
    public Item[] appropriateItems;
    public ItemQuantityCombo[] resourcesNeeded;
    public ItemQuantityCombo[] resourcesWhenTerraformed;
    public int coinToGain;
    public bool hasImportantResources;

    [Space]
    public bool useCorrespondingBase;
    public TileBase[] basesToUseWhenModified;

}
