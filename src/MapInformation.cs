/*
 * Holds one map's hidden treasures and pawns and answers lookups by tile position against them.
 * Awake gathers the pawns from child objects, and CheckPawnOnTile filters them by whether they
 * block the player and whether the player could land there from water.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapInformation : MonoBehaviour
{
    public List<Treasure> SecretItems => HiddenTreasures;
    public PawnController[] SecretPawns => HiddenPawns;

    [Header("Secrets")]
    [SerializeField]
    private List<Treasure> HiddenTreasures;
    [SerializeField]
    private PawnController[] HiddenPawns;
    [SerializeField]
    private PawnController[] pawns;

    private void Awake()
    {
        // Replaces any serialized pawn list with every PawnController found under this object.
        pawns = GetComponentsInChildren<PawnController>();
    }
    public Treasure SearchForTreasure(Vector3Int pos)
    {
        // Returns the first treasure at the position, or null if none matches.
        foreach(var e in HiddenTreasures)
        {
            if (pos == e.position)
                return e;
        }

        return null;
    }

    public PawnController CheckPawnOnTile(Vector3Int pos, bool isPlayer = true)
    {
        foreach (PawnController pawn in pawns)
        {
            if (pawn == null)
                continue;

            if (pawn.IsOnTile(pos))
            {
                // For player queries, pawns that do not block the player are ignored.
                if (isPlayer && !pawn.BlockPlayer)
                    continue;

                var targetTile = MapManager.GetTile(pos);
                var biome = MapManager.TilesData[targetTile].tileBiome;

                // From water, a target tile that is neither water nor beach and does not authorize
                // landing yields null at once, without checking the remaining pawns.
                if(PlayerPawn.Instance.CurrentBiome == TileSettings.Biome.WATER && biome != TileSettings.Biome.WATER && biome != TileSettings.Biome.BEACH && !MapManager.TilesData[targetTile].authorizeLanding)
                    return null;

                return pawn;
            }
        }

        return null;
    }
}
[System.Serializable]
public class Treasure
{
    public int coinAmount;
    public Vector3Int position;
    public ItemQuantityCombo itemHidden;
    public ChestPawn hiddenChest;
}
