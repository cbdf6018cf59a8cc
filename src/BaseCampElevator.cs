/*
 * Moving platform that, when used, starts its movement and sends a Took message. On reaching its
 * current target stage it stops the moving sound, moves the player's map tile and loads the world
 * map scene. It can be used only after the Take Elevator quest node leaves the inactive state.
 */
using FMODUnity;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;
using PixelCrushers;
using UnityEngine;
using static MusicAndAmbiancePlayer;

public class BaseCampElevator : MovingPlatform, IUsable
{
    [SerializeField] private Vector3Int posOnMapAfterElevator = default;

    private void OnDisable()
    {
        StopMovingSFX();
    }

    public void OnInteract()
    {
        ActivateMovement();
        MessageSystem.SendMessage(this, "Took", "Base Camp Elevator");
    }

    protected override void CheckStop()
    {
        Vector3 target = positions[currentStage];
        Vector3 mypos = transform.localPosition;
        Vector3 difference = target - mypos;
        // An axis within 0.05 of the target counts as arrived. For example, a difference of (0.03,
        // -1.2) normalizes to (0, -1). Arrival is handled only when both axes snap to zero.
        if (Mathf.Abs(difference.x) < 0.05f)
            difference.x = 0;
        if (Mathf.Abs(difference.y) < 0.05f)
            difference.y = 0;
        directionVector = difference.normalized;
        if (directionVector == Vector2.zero)
        {
            StopMovingSFX();
            MapCacheManipulation.ChangePlayerTile(posOnMapAfterElevator, false);
            SceneHandler.Load(SceneHandler.Scene.WorldMap.ToString());
        }
    }

    public void OnConfirm(ItemObject withItem = null)
    {
    }

    public void OnCancel()
    {
    }

    public bool IsInteractable()
    {
        return QuestMachine.GetQuestNodeState("FindingDrystan", "Take Elevator") != QuestNodeState.Inactive;
    }

    public void StartCutsceneSFXGoingDown(int start)
    {
        if (start > 0)
            PlayMovingSFX();
        else
            StopMovingSFX(false);
    }

    public void StartCutsceneSFXGoingUp(int start)
    {
        if (start > 0)
            PlayMovingSFX();
        else
            StopMovingSFX();
    }
}
