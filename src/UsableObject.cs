using UnityEngine;
using FMODUnity;
using PixelCrushers.DialogueSystem;

/// <summary>
/// Represents a PC that is a simple, one-time object that uses animation, dialogue and possibly Fungus, but is not an ITEM that is keptable in the inventory.
/// </summary>
public class UsableObject : AIUsable, IUsable
{
    /// <summary>
    /// Run through the Dialogue System Lua at the end of OnInteract when not empty.
    /// </summary>
    [SerializeField] protected string luaToRunOnInteract;

    //Three animations are often used (from non-interact to interact, idle, and from interact to non-interact)
    [Header("Player Animations")]
    [Tooltip("Player-Only - Size of the array should be 3 because there is always 3 animations: get item out, use item, put item away.")]
    [SerializeField] protected AnimationClip[] animations;
    /// <summary>
    /// State clip names in the player's controller that the override replaces; the clips in
    /// animations go in the same order.
    /// </summary>
    protected string buildUpAnimation = "Use_Transition_In";
    protected string animationToOverride = "Use_Loop";
    protected string windDownAnimation = "Use_Transition_Out";

    [Header("Sound Settings")]
    public EventReference startInteractionSFX;
    public EventReference stopInteractionSFX;

    protected FMOD.Studio.EventInstance SFXInstance;

    public override void Init()
    {
        base.Init();
        Transform child = transform.Find("Position");
        // A child named "Position" sets where the player stands; without one the object itself is
        // used.
        Position = (child != null) ? child.gameObject : gameObject;
        LocatedIn = GetComponentInParent<BuildingLocation>();
    }

    public bool IsInteractable()
    {
        // One user at a time: interactable only while UsedBy is empty.
        return UsedBy == null;
    }
    public virtual void OnInteract()
    {
        // Player cannot interact with the table if another instance is using it
        if (UsedBy != null) return;

        // Stop player movements
        PlayerController.Instance.StopMovement();
        PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.BLOCKED);

        //--- SET POSITION and ROTATION
        Transform playerTransform = PlayerController.Instance.transform;

        if (!freePosition)
        {
            // Only x is snapped, so the player keeps their height and depth.
            playerTransform.position = new Vector3(Position.transform.position.x, playerTransform.position.y, playerTransform.position.z);
        }

        if (shouldForceRotation)
        {
            // A y rotation of 180 mirrors the player to face left.
            PlayerController.Instance.transform.eulerAngles = lookLeft ? new Vector3(0, 180, 0) : Vector3.zero;
        }


        // Claims the object so IsInteractable turns false until OnCancel releases it.
        UsedBy = PlayerController.Instance;

        //Place the player behind the current item
        if (SpriteRenderer != null)
        {
            // One order above the object so the player sprite draws in front of it.
            PlayerController.Instance.SpriteRenderer.sortingOrder = SpriteRenderer.sortingOrder + 1;
        }

        //--- SET ANIMATIONS
        AnimatorOverrideController overrideController = PlayerController.Instance.Animator.runtimeAnimatorController as AnimatorOverrideController;

        // Throws unless the controller is an AnimatorOverrideController and at least three clips
        // are set.
        overrideController[buildUpAnimation] = animations[0];
        overrideController[animationToOverride] = animations[1];
        overrideController[windDownAnimation] = animations[2];

        //Play any interaction start sound or visual effect
        if (!startInteractionSFX.IsNull)
            RuntimeManager.PlayOneShotAttached(startInteractionSFX, gameObject);

        PlayerController.Instance.Animator.SetBool("IsUsingItem", true);

        if (!string.IsNullOrEmpty(luaToRunOnInteract))
        {
            Lua.Run(luaToRunOnInteract);
        }
    }

    public virtual void OnCancel()
    {
        //Play any interaction stop sound
        if (!stopInteractionSFX.IsNull)
            RuntimeManager.PlayOneShotAttached(stopInteractionSFX, gameObject);

        //Toggle conditions depending on whether it's actively being used
        if(UsedBy == PlayerController.Instance)
            UsedBy = null;

        // Clearing this flag lets the animator move to the wind-down clip.
        PlayerController.Instance.Animator.SetBool("IsUsingItem", false);
    }

    public virtual void OnConfirm(ItemObject withItem = null)
    {
    }
}
