using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Pawn that opens its linked storage on interaction.
/// </summary>
public class ChestPawn : PawnController
{
    [SerializeField] private SecondaryStorage linkedStorage;

    public override void ActionOnInteract()
    {
        base.ActionOnInteract();

        // Base call comes first so the player's last target is this chest before storage opens.
        linkedStorage.OnInteract();
    }

    protected override void OnSaveDataApplied()
    {
        base.OnSaveDataApplied();
    }
}
