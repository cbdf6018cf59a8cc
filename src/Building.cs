/*
 * Asset data for one building: the prefab and characters to spawn with it, its highest level, and
 * which exterior or interior sprite layers it uses.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Building", menuName = "Building/Building")]
public class Building : CodexElement
{
    [Space]
    public GameObject BuildingPrefab;
    public GameObject[] charactersToInstantiate;
    [Space]
    public int MaxLevel;

    [Header("Building Sprites")] 
    public bool HasExteriorForeground;

    public Sprite[] InteriorBackgroundSprites;

    [Space]
    public bool HasInteriorForeground;

    public Sprite[] InteriorForegroundSprites;
}
