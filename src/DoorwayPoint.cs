/*
 * Moves the player between linked doorways. StartDoorInteraction checks the optional Lock first:
 * it may open the code UI, consume a key, or play an unlock animation. Otherwise it sets the FMOD
 * InsideBuilding parameter and starts GoThroughDoorCoroutine on the player. That coroutine blocks
 * the player and plays the walk-in and walk-out steps through an animator integer named after the
 * entry type. While the screen is black it calls ChangeRoom, which swaps the active room, camera,
 * sorting layer and position to the linked doorway. Trigger callbacks fade an exit door's sprite
 * while the player stands behind it, and the static OnUsedDoor event fires after each completed
 * passage.
 */
using System;
using System.Collections;
using Cinemachine;
using DG.Tweening;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

/// <summary>
/// A doorway needs linkedDoorway set, because GoThroughDoorCoroutine and ChangeRoom dereference it
/// without a null check.
/// </summary>
public class DoorwayPoint : AIUsable, IUsable
{
    [Header("Doorway Point Setting")]
    public EntryType entryType;
    /// <summary>
    /// Exact sorting layer name that the player sprite must be on for OnTriggerEnter2D to start
    /// fading this door.
    /// </summary>
    [SerializeField] protected string doorLayer;
    protected enum DoorMaterial { None, Wood, Stone, Metal };
    /// <summary>
    /// ChangeRoom assigns the member name as the player's sorting layer, so the names must match
    /// sorting layers in the project. The value also sets InsideBuilding: Outside gives 0, Inside
    /// gives 1.
    /// </summary>
    public enum TargetLayer { Inside, Outside };
    public TargetLayer targetLayer;
    public Animator doorAnimator;
    public AnimatorOverrideController runtimeDoorAnim;
    private readonly string[] _animations = { "Closed", "Closing", "Opening", "Unlocked" };

    [Space]
    [SerializeField] private EventReference OnOpenSFX;
    [SerializeField] private EventReference OnLockSFX;
    [SerializeField] private EventReference OnUnlockSFX;

    [Header("Doorway Settings")]
    [Tooltip("Which room should this reveal when you use this doorway. if null, wont activate anything")]
    [SerializeField] protected GameObject targetRoom;
    [Tooltip("Which door should the player be on the other side of using this one")]
    [SerializeField] protected DoorwayPoint linkedDoorway;
    [Tooltip("If null, will use the player zoomed out camera")]
    [SerializeField] protected CinemachineVirtualCamera linkedCamera;
    [Tooltip("Check to have the player perform the opposite animation than the door type linked")]
    [SerializeField] protected bool reverseFirstAnimation;
    /// <summary>
    /// Swaps the Out walk clip for this passage. The linked doorway's reverseFirstAnimation does
    /// the same, but only when this door's reverseFirstAnimation is off.
    /// </summary>
    [SerializeField] protected bool reverseSecondAnimation;

    [Space]
    [SerializeField] protected DoorMaterial material;

    #region INTERACTABLE IMPLEMENTATION

    public Interactable interactable { get; set; }

    public virtual bool IsInteractable()
    {
        return true;
    }

    #endregion

    /// <summary>
    /// The alpha tween running on the door sprite. It is killed before a new fade starts and on
    /// disable, so two fades never run at once.
    /// </summary>
    private Sequence fadeDoor;

    public CinemachineVirtualCamera LinkedCamera { get { return linkedCamera; } }
    public Animator DoorAnimator { get { return doorAnimator; } }
    public DoorwayPoint LinkedDoorway { get { return linkedDoorway; } }
    public bool ReverseFirstAnimation { get { return reverseFirstAnimation; } }
    /// <summary>
    /// Static, so subscribers hear passages through every doorway, not just this one.
    /// </summary>
    public static event UsedDoor OnUsedDoor;
    public delegate void UsedDoor();
    /// <summary>
    /// The Lock on the same GameObject, cached in Awake. Null means the door never asks for a code
    /// or key.
    /// </summary>
    public Lock LinkedLock { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        this.LinkedLock = this.GetComponent<Lock>();
    }

    public override void Init()
    {
        base.Init();
        // With no child named Center, the doorway's own object is used. The player is snapped to
        // this x on entry, and a passage through the linked doorway places the player here.
        this.Position = this.transform.Find("Center")?.gameObject ?? this.gameObject;
        this.interactable = this.GetComponentInChildren<Interactable>();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Killing a half-finished fade and restoring full alpha keeps a door disabled mid-fade
        // from reappearing see-through.
        if (fadeDoor != null)
        {
            fadeDoor.Kill();
        }

        if (SpriteRenderer != null)
        {
            SpriteRenderer.color = new Color(SpriteRenderer.color.r, SpriteRenderer.color.g, SpriteRenderer.color.b, 1f);
        }
    }


    protected virtual void OnTriggerEnter2D(Collider2D collision)
    {
        // Only exit doors fade, and only while the player sprite is on the configured doorLayer.
        if (collision.CompareTag("Player") && PlayerController.Instance.ObjectSprite.sortingLayerName == doorLayer && entryType == EntryType.Exit)
        {
            FadeDoor(true);
        }
    }

    protected virtual void OnTriggerExit2D(Collider2D collision)
    {
        // Restoring compares against the door sprite's own layer rather than doorLayer. The
        // activeInHierarchy check avoids starting a tween on an object that is being deactivated.
        if (collision.CompareTag("Player") && SpriteRenderer != null && PlayerController.Instance.ObjectSprite.sortingLayerName == SpriteRenderer.sortingLayerName && entryType == EntryType.Exit && gameObject.activeInHierarchy)
        {
            FadeDoor(false);
        }
    }

    protected virtual IEnumerator GoThroughDoorCoroutine()
    {
        // Passing through clears the lock, so the door stays unlocked afterwards.
        if (LinkedLock != null)
        {
            LinkedLock.LockType = LockType.NONE;
        }

        if (!this.OnOpenSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(this.OnOpenSFX, default(Vector3));
        }

        PlayerController player = PlayerController.Instance;
        player.DisableVerticalGravity();
        Animator anim = this.GetComponent<Animator>();
        if (anim != null)
        {
            anim.SetBool("Bouncing", false);
        }
        // The player stays blocked and without vertical gravity until the very end of the
        // coroutine.
        player.SwitchCharacterControllerState(CharacterController2D.State.BLOCKED);

        // Only x is snapped to the door centre; y and z are kept.
        player.transform.position = new Vector3(this.Position.transform.position.x, player.transform.position.y, player.transform.position.z);
        // Saved so ChangeRoom can restore the order after the player was drawn behind the door.
        int prevOrder = player.ObjectSprite.sortingOrder;

        if (this.doorAnimator != null)
        {
            this.PlayOpenCloseSFX();
            this.doorAnimator.SetTrigger("Open");
            this.doorAnimator.SetBool("playerInRange", false);
            if (this.linkedDoorway.DoorAnimator != null)
            {
                this.linkedDoorway.DoorAnimator.SetBool("playerInRange", true);
            }
        }

        // The cast assumes the player's controller is an AnimatorOverrideController. Both the clip
        // swaps below and the reset at the end rely on it.
        AnimatorOverrideController overrideAnimator = player.Animator.runtimeAnimatorController as AnimatorOverrideController;

        if (this.reverseFirstAnimation)
        {
            // For an Entrance, Walk_Back_In is overridden with the Walk_Front_In clip; for an
            // Exit, Walk_Front_In takes the Walk_Back_In clip.
            overrideAnimator[this.entryType == EntryType.Entrance ? "Walk_Back_In" : "Walk_Front_In"] = overrideAnimator[this.entryType == EntryType.Entrance ? "Walk_Front_In" : "Walk_Back_In"];
        }
        else if (this.linkedDoorway.reverseFirstAnimation || this.reverseSecondAnimation)
        {
            overrideAnimator[this.entryType == EntryType.Entrance ? "Walk_Back_Out" : "Walk_Front_Out"] = overrideAnimator[this.entryType == EntryType.Entrance ? "Walk_Front_Out" : "Walk_Back_Out"];
        }

        // Value 1 starts the walk-in step. The one-frame wait lets the animator enter that state
        // before its length is read.
        player.Animator.SetInteger(this.entryType.ToString(), 1);
        yield return null;

        float animationTime = player.Animator.GetCurrentAnimatorStateInfo(0).length;
        // Waits half the clip minus 0.05 s. For example, a 1 s clip waits 0.45 s, and the sprite
        // change below then spans the remaining 0.5 s.
        yield return new WaitForSeconds(animationTime / 2 - 0.05f);

        // For an entrance with door art and animator, the player is drawn one order below the door
        // so it seems to pass behind it. Without either, the player fades out instead. An exit
        // with both gets neither change.
        if (this.SpriteRenderer != null && this.DoorAnimator != null && this.entryType == EntryType.Entrance)
        {
            player.ObjectSprite.sortingOrder = this.SpriteRenderer.sortingOrder - 1;
        }
        else if (this.SpriteRenderer == null || this.DoorAnimator == null)
        {
            player.ObjectSprite.DOFade(0f, animationTime / 2);
        }

        yield return new WaitForSeconds(animationTime / 2);

        // The 0.75 s wait is longer than the 0.5 passed to FadeBlack, so the room swap happens
        // once the screen is black.
        CameraManager.Instance.FadeBlack(true, 0.5f);
        yield return new WaitForSeconds(0.75f);

        ChangeRoom(player.ObjectSprite, prevOrder);

        CameraManager.Instance.FadeBlack(false, 0.5f);

        // Value 2 starts the walk-out step on the far side.
        player.Animator.SetInteger(this.entryType.ToString(), 2);
        yield return null;

        animationTime = player.Animator.GetCurrentAnimatorStateInfo(0).length;

        // Fades back in only in the case that faded out above.
        if (this.SpriteRenderer == null || this.DoorAnimator == null)
        {
            player.ObjectSprite.DOFade(1f, animationTime / 2);
        }

        // This step waits the full clip length, unlike the two halves before it.
        yield return new WaitForSeconds(animationTime);
        player.Animator.SetInteger(this.entryType.ToString(), 0);
        player.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);

        // Moves the interaction target to the linked doorway so the player can use it straight
        // away to go back. The Contains check keeps it from being listed twice.
        player.targetInteracts.Remove(this.GetComponentInChildren<Interactable>());

        if (!player.targetInteracts.Contains(linkedDoorway.Interactable))
        {
            player.targetInteracts.Add(linkedDoorway.Interactable);
        }

        player.TargetInteract = linkedDoorway.Interactable;

        // Nulling the overrides restores the controller's default walk clips, so a reversal set
        // for this passage does not carry over to the next one.
        overrideAnimator["Walk_Front_In"] = null;
        overrideAnimator["Walk_Front_Out"] = null;
        overrideAnimator["Walk_Back_In"] = null;
        overrideAnimator["Walk_Back_Out"] = null;

        player.ReactivateVerticalGravity();

        OnUsedDoor?.Invoke();

        var location = GetComponentInParent<BuildingLocation>();
        if (location != null)
        {
            // The message name is the entry type plus "ed"; for example, Exit sends "Exited", with
            // the building's name as the parameter.
            string msgToSend = entryType.ToString() + "ed";
            PixelCrushers.MessageSystem.SendMessage(this, msgToSend, location.name);
        }
    }

    /// <summary>
    /// Does the instant part of a passage while the screen is black. Camera falls back to the main
    /// scene camera when no linkedCamera is set.
    /// </summary>
    public virtual void ChangeRoom(SpriteRenderer character, int targetSortingOrder, bool teleport = false)
    {
        CameraManager.Instance.LookAtCamera(linkedCamera != null ? linkedCamera : CameraManager.Instance.MainSceneCamera);

        // This loop ends only if each RemoveAsInteractable call shrinks the list.
        while (PlayerController.Instance.targetInteracts.Count > 0)
        {
            PlayerController.Instance.targetInteracts[0].RemoveAsInteractable();
        }

        // Leaving a building hides its interior, runs its savers' OnBeforeSceneChange, refreshes
        // its characters and clears LocatedIn, all before the new room is activated.
        if (PlayerController.Instance.LocatedIn != null)
        {
            PlayerController.Instance.LocatedIn.insideEnvironment.SetActive(false);
            foreach (PixelCrushers.Saver saver in PlayerController.Instance.LocatedIn.saversInside)
            {
                saver.OnBeforeSceneChange();
            }
            PlayerController.Instance.LocatedIn.UpdateCharactersInside();
            PlayerController.Instance.LocatedIn = null;
        }

        if (targetRoom != null)
        {
            targetRoom.SetActive(true);
            BuildingLocation building = targetRoom.GetComponentInParent<BuildingLocation>();
            if (building != null)
            {
                building.UpdateCharactersInside();
                building.InitializeUsableObjectRelated();
            }
            PlayerController.Instance.LocatedIn = building;
        }

        // The outside walls are visible only while the player is not inside a building.
        foreach (OutsideWall wall in OutsideWall.outsideWalls)
        {
            wall.gameObject.SetActive(PlayerController.Instance.LocatedIn == null);
        }

        character.sortingLayerName = this.targetLayer.ToString();
        character.sortingOrder = targetSortingOrder;
        // The player lands on the linked doorway's Position in x and y; z is kept.
        character.transform.position = new Vector3(this.linkedDoorway.Position.transform.position.x, this.linkedDoorway.Position.transform.position.y, character.transform.position.z);
    }

    public void ChangeRoomCutscene()
    {
        // Used outside the walking coroutine, so the player goes straight to its default sorting
        // order.
        this.ChangeRoom(PlayerController.Instance.ObjectSprite, PlayerController.Instance.DefaultSortingOrder, true);
    }

    protected void FadeDoor(bool shouldFade)
    {
        if (this.SpriteRenderer == null)
        {
            return;
        }

        if (fadeDoor != null) fadeDoor.Kill();

        fadeDoor = DOTween.Sequence();
        // Fades the door to 0.4 alpha while the player is behind it, or back to 1, over 0.5 s.
        fadeDoor.Append(this.SpriteRenderer.DOFade(shouldFade ? 0.4f : 1f, 0.5f));
    }

    protected void PlayCreakSFX(bool opening)
    {
        // The instance follows the door's transform. Releasing it right after start lets FMOD free
        // it once the sound finishes. The two methods below use the same pattern.
        var imprintSFX = RuntimeManager.CreateInstance(opening ? "event:/Actions/Door/Door Creak Open" : "event:/Actions/Door/Door Creak Close");
        RuntimeManager.AttachInstanceToGameObject(imprintSFX, transform);

        imprintSFX.setParameterByNameWithLabel("DoorMaterial", material.ToString());
        
        imprintSFX.start();
        imprintSFX.release();
    }

    public void PlayOpenCloseSFX()
    {
        var imprintSFX = RuntimeManager.CreateInstance("event:/Actions/Door/Door OpenClose");
        RuntimeManager.AttachInstanceToGameObject(imprintSFX, transform);

        imprintSFX.setParameterByNameWithLabel("DoorMaterial", material.ToString());

        imprintSFX.start();
        imprintSFX.release();
    }

    protected void PlayKnockSFX()
    {
        var imprintSFX = RuntimeManager.CreateInstance("event:/Actions/Door/Door Knock");
        RuntimeManager.AttachInstanceToGameObject(imprintSFX, transform);

        imprintSFX.setParameterByNameWithLabel("DoorMaterial", material.ToString());

        imprintSFX.start();
        imprintSFX.release();
    }

    public virtual void OnInteract()
    {
        StartDoorInteraction();
    }

    public void StartDoorInteraction()
    {
        // A doorway whose UsedBy is already set ignores the interaction.
        if (UsedBy != null) return;

        if (LinkedLock != null)
        {
            // A code lock only opens the lock UI with the code; no passage starts from this call.
            if (LinkedLock.LockType == LockType.CODE)
            {
                UIManager.Instance.LockUI.Open(this, LinkedLock.lockCode);
                return;
            }
            else if (LinkedLock.LockType == LockType.KEY)
            {
                // A null requiredKey skips the key check. Otherwise a count of 0 or less shows an
                // error alert and stops.
                if (LinkedLock.requiredKey != null && GameManager.Instance.PlayerInventory.CheckInventoryForItem(LinkedLock.requiredKey) <= 0)
                {
                    // If the lookup returns its own key, there is no translation for this item
                    // type, and the default item text is used instead.
                    string itemType = PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText(LinkedLock.requiredKey.itemType + "_Text");
                    if (itemType == LinkedLock.requiredKey.itemType + "_Text")
                    {
                        itemType = PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText("DEFAULT_ITEM_Text");
                    }

                    string alertInfo = PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText("Missing_Item_Text").Replace("{TYPE}", PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText(itemType));
                    WorldUIManager.Instance.AddAlertToShow(alertInfo, null, Alert.AlertType.ERROR);
                    return;
                }

                // One key is consumed and the lock is cleared before any animation plays.
                GameManager.Instance.PlayerInventory.RemoveItemFromPlayerInventory(LinkedLock.requiredKey, 1);
                LinkedLock.LockType = LockType.NONE;

                // With a lock animator, only the unlock animation plays and the player stays on
                // this side. Without one, execution falls through and the passage starts at once.
                if (LinkedLock.LockAnimator != null)
                {
                    PlayerController.Instance.StartCoroutine(this.Unlock(false));
                    return;
                }
            }
        }

        // Sets the global FMOD parameter before the passage: 0 for outside, 1 for inside.
        float value = this.targetLayer == TargetLayer.Outside ? 0 : 1;
        RuntimeManager.StudioSystem.setParameterByName("InsideBuilding", value);

        // The coroutine runs on the player, so it keeps going when ChangeRoom deactivates the room
        // holding this doorway.
        PlayerController.Instance.StartCoroutine(this.GoThroughDoorCoroutine());
    }

    public void UnlockDoor()
    {
        // Requires a Lock component, since LinkedLock is dereferenced here.
        if (LinkedLock.LockAnimator == null)
        {
            return;
        }

        PlayerController.Instance.StartCoroutine(this.Unlock(false));
    }

    private IEnumerator Unlock(bool continueThroughDoor)
    {
        PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.BLOCKED);
        // Clearing both triggers first stops a stale trigger from firing after this animation.
        LinkedLock.LockAnimator.ResetTrigger("Lock");
        LinkedLock.LockAnimator.ResetTrigger("Unlock");
        LinkedLock.LockAnimator.SetTrigger(this.LinkedLock.LockType == LockType.NONE ? "Unlock" : "Lock");
        if (this.LinkedLock.LockType == LockType.NONE && !this.OnUnlockSFX.IsNull)
        {
            RuntimeManager.PlayOneShotAttached(this.OnUnlockSFX, this.gameObject);
        }
        else if (!this.OnLockSFX.IsNull)
        {
            RuntimeManager.PlayOneShotAttached(this.OnLockSFX, this.gameObject);
        }

        // The frame wait lets the lock animator enter the triggered state before its length sets
        // the wait.
        yield return null;

        yield return new WaitForSeconds(LinkedLock.LockAnimator.GetCurrentAnimatorStateInfo(0).length);

        // True repeats the tail of StartDoorInteraction. False just gives the player control back.
        if (continueThroughDoor)
        {
            float value = this.targetLayer == TargetLayer.Outside ? 0 : 1;
            RuntimeManager.StudioSystem.setParameterByName("InsideBuilding", value);

            PlayerController.Instance.StartCoroutine(this.GoThroughDoorCoroutine());
        }
        else
        {
            PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
        }
    }

    public void OnConfirm(ItemObject withItem = null)
    {
    }

    public void OnCancel()
    {
    }
}
