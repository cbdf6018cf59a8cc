/*
 * After save data is applied, a pawn queued for deletion is marked deleted, removed from the queue
 * and destroyed. A pawn queued to slide runs CachePawnSlide half a second later.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class NPCPawn : PawnController
{
    protected override void OnSaveDataApplied()
    {
        if (MapCacheManipulation.PawnsMarkedForDeletion.Contains(key))
        {
            p_data.deleted = true;
            MapCacheManipulation.PawnsMarkedForDeletion.Remove(key);
            Destroy(gameObject);
            return;
        }

        if (MapCacheManipulation.PawnsToSlide.ContainsKey(key))
        {
            Invoke("CachePawnSlide", 0.5f);
        }
    }
}
