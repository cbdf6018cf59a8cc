/*
 * Moves a pawn to the last entry in possiblePositions whose Lua condition holds or is empty,
 * checking once on enable and again each time save data is applied. Each check is delayed by 0.1
 * seconds. A pathfinding pawn gets the chosen cell as its new target. Any other pawn slides there
 * only when it isn't already on it.
 */
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using System;
using UnityEngine;

public class CheckPawnLocation : MonoBehaviour
{
    [SerializeField] PawnController pawn;
    [SerializeField] PositionCondition[] possiblePositions;
    private void OnEnable()
    {
        pawn = GetComponent<PawnController>();
        SaveSystem.saveDataApplied += OnSaveDataApplied;
        OnSaveDataApplied();
    }
    private void OnDisable()
    {
        SaveSystem.saveDataApplied -= OnSaveDataApplied;
    }

    private void OnSaveDataApplied()
    {
        // Each call schedules its own delayed CheckLocation, so enabling and a save load in quick
        // succession run the check twice.
        Invoke(nameof(CheckLocation), 0.1f);
    }

    private void CheckLocation()
    {
        Vector3Int posToTarget = pawn.CurrentPosition;

        // Later matching entries override earlier ones, so list order sets priority. If nothing
        // matches, the pawn's current cell is kept.
        foreach (var data in possiblePositions)
        {
            if (!string.IsNullOrEmpty(data.luaCondition))
            {
                bool result = Lua.Run($"return ({data.luaCondition})").asBool;
                if (!result)
                {
                    continue;
                }
            }
            posToTarget = data.position;

        }

        // IsSubclassOf is false for the type itself, so a pawn whose exact type is PathfindingPawn
        // takes the sliding branch below.
        if (pawn.GetType().IsSubclassOf(typeof(PathfindingPawn)))
        {
            (pawn as PathfindingPawn)?.SetNewTargetPos(posToTarget);
            return;
        }

        if (pawn.CurrentPosition != posToTarget)
        {
            pawn.SlidePawnToNewPos(posToTarget);
        }
        
    }
}

[Serializable]
public class PositionCondition
{
    public Vector3Int position;
    [TextArea] public string luaCondition;

}
