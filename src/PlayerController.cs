/*
 * This is the player singleton, built on CharacterController2D. It turns PlayerInput message
 * callbacks for movement, run, jump, interact and delivery into controller state, and each physics
 * tick picks a velocity from that state before the base class moves the body. Pressing interact
 * lights up the current TargetInteract, and releasing it performs the interaction; holding it long
 * enough instead reveals outlines through a coroutine and static events. UI state changes push the
 * player into BLOCKED, and once the UI and any conversation close, climbing, using, dodging or
 * normal state is restored from flags saved at the switch. Animator overrides swap the idle and
 * walk clips for exhaustion and crouching, and several methods are callable from Dialogue System
 * Lua while the component is enabled.
 */
using System.Collections;
using Elendow.SpritedowAnimator;
using FMODUnity;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using System.Collections.Generic;


public class PlayerController : CharacterController2D
{
    // The Player's instance
    private static PlayerController instance;
    /// <summary>
    /// Holds whichever PlayerController ran Awake most recently.
    /// </summary>
    public static PlayerController Instance { get { return instance; } }
    private QuestJournal questJournal;
    public QuestJournal QuestJournal => questJournal;
    
    // Other components
    public List<Interactable> targetInteracts = new List<Interactable>();
    
    //Overrides for when you are too tired and is slow.
    [Header("Animation Overrides For Exhaustion")]
    [SerializeField] protected AnimationClip exhaustedIdle;
    [SerializeField] protected AnimationClip exhaustedWalk;
    /// <summary>
    /// These hold the clips that were in place when the exhausted clips were applied, so
    /// UpdateExhaustedAnimation can put them back.
    /// </summary>
    protected AnimationClip idleBeforeExhausted;
    protected AnimationClip walkBeforeExhausted;

    [Header("Player Specific")]
    [SerializeField] private Interactable targetInteract;
    public Interactable TargetInteract
    {
        get { return targetInteract; }
        set
        {
            //Track what the current authored one is to both deactivate its outline and pass it along as previous only when a new one is assigned. This ensures that the pass-through chain will only happen on an "actual detected change in interactable"
            Interactable previouslyCachedInteractable = targetInteract;

            targetInteract = value;
            // The old outline is cleared before the new border is set, so assigning the same
            // interactable again still leaves its border on.
            if (previouslyCachedInteractable != null)
            {
                previouslyCachedInteractable.DeactivateOutline();
            }
            if (targetInteract != null)
            {
                targetInteract.SetBorder(true, true);
            }
        }
    }
    /// <summary>
    /// Holds the parent object of the interactable last used. The USING cancel path, CheckState and
    /// PerformHit all read it.
    /// </summary>
    public GameObject lastTargetInteracted;
    [Space]
    private MinigameController minigameController;
    public MinigameController MinigameController => minigameController;
    /// <summary>
    /// Set on a press over a target, so a release only interacts when the press also began on one.
    /// </summary>
    private bool startedInteraction = false;
    /// <summary>
    /// CheckState records these two flags when a UI opens, so the matching state can be restored
    /// when it closes.
    /// </summary>
    private bool wasClimbingBeforeSwitch;
    private bool wasJumpingBeforeSwitch;
    [SerializeField] private SpriteAnimator buffVFX;
    public SpriteAnimator BuffVFX
    {
        get { return buffVFX; }
    }

    [Space]
    [SerializeField] protected EventReference OnAutoClimbUpSFX;

    /// <summary>
    /// Seconds the interact key must stay down before HoldingInteract turns on and OnHeldInteract
    /// fires.
    /// </summary>
    [SerializeField] private float holdTimeBeforeOutlines = 0.5f;

    public bool HoldingInteract { get; set; }
    private List<KeyValuePair<AnimationClip, AnimationClip>> playerOverrides;
    
    public delegate void HeldInteract();
    public static event HeldInteract OnHeldInteract;
    public static event HeldInteract OnReleaseInteract;
    private Coroutine showOutlines;
    public PlayerInput currentInput;
    
    protected override void Awake()
    {
        // Make Player's Data Unique
        if (instance != null && instance != this)
        {
            // When a second player appears, the older instance's object is destroyed and this one
            // becomes the instance and runs its setup.
            Destroy(instance.gameObject);
        }
        // The instance is assigned before base.Awake, so code run during base setup already sees
        // this object as Instance.
        instance = this;
        
        base.Awake();
        minigameController = GetComponent<MinigameController>();
        questJournal = GetComponent<QuestJournal>();
        currentInput = GetComponent<PlayerInput>();
    }

    private void OnEnable()
    {
        // Each name registered here is removed in OnDisable under the same string, so Lua can
        // reach these methods only while the player is enabled.
        Lua.RegisterFunction("SwitchPlayerControllerState", this,
            SymbolExtensions.GetMethodInfo(() => SwitchCharacterControllerState(string.Empty)));
        Lua.RegisterFunction("CheckLocation", this, SymbolExtensions.GetMethodInfo(() => GetLocation()));
        Lua.RegisterFunction("HasPickaxe", this, SymbolExtensions.GetMethodInfo(() => HasPickaxe()));
        Lua.RegisterFunction("ReceiveOldTools", this, SymbolExtensions.GetMethodInfo(() => ReceiveOldTools()));
        Lua.RegisterFunction("ReturnGeneratedQuest", this, SymbolExtensions.GetMethodInfo(() => ReturnGeneratedQuest()));
        Lua.RegisterFunction("IsInVillage", this, SymbolExtensions.GetMethodInfo(() => IsInVillage()));
        Lua.RegisterFunction("CinematicMode", this, SymbolExtensions.GetMethodInfo(() => CinematicMode(-1)));

        // Every clip override is cleared on enable; Start then reapplies the exhausted clips if
        // they are needed.
        ResetAllOverrides();

        PlayerStats.OnExhaustedValueChanged += UpdateExhaustedAnimation;
        UIManager.OnUIStateChanged += CheckState;
    }

    private void Update()
    {
        // If no "Run" action exists, isPressed is null and isRunning keeps its last value. Running
        // needs the key held, no exhaustion and no crouch.
        var isPressed = currentInput.actions.FindAction("Run")?.IsPressed();
        if (isPressed != null)
        {
            isRunning = isPressed.Value && !GameManager.Instance.PlayerStats.Energy.Exhausted && !isCrouched; 
        }
        
    }

    private void OnDisable()
    {
        Lua.UnregisterFunction("SwitchPlayerControllerState");
        Lua.UnregisterFunction("CheckLocation");
        Lua.UnregisterFunction("HasPickaxe");
        Lua.UnregisterFunction("ReceiveOldTools");
        Lua.UnregisterFunction("ReturnGeneratedQuest");
        Lua.UnregisterFunction("IsInVillage");
        Lua.UnregisterFunction("CinematicMode");

        PlayerStats.OnExhaustedValueChanged -= UpdateExhaustedAnimation;
        UIManager.OnUIStateChanged -= CheckState;
    }

    private void Start()
    {
        UpdateExhaustedAnimation();
    }
    
    protected override void FixedUpdate()
    {
        // In debug cinematic mode the state machine is bypassed and movement uses cinematicSpeed.
        if (GameManager.Instance.DebugMode && cinematicMode)
        {
            ComputeInputVelocity(cinematicSpeed);
        }
        else
        {
            switch (state)
            {
                case State.NORMAL:
                    ComputeInputVelocity();
                    break;
                case State.CONVERSATION:
                case State.DEAD:
                case State.BLOCKED:
                case State.CLIMBING:
                    // States not listed, such as USING or DODGING, leave velocity as it is. A
                    // dodge interrupted by BLOCKED keeps its momentum because of
                    // wasJumpingBeforeSwitch.
                    if (!wasJumpingBeforeSwitch)
                    {
                        StopMovement();
                    }
                    break;
            }
        }

        shouldClampOnScreen = state != State.BLOCKED;

        base.FixedUpdate();

        // Jumping counts as grounded for the animator, so the airborne animation does not replace
        // the jump.
        anim.SetBool("IsGrounded", collisions.below || isJumping);

        // The buff effect follows the player's sorting layer so it draws on the same layer.
        buffVFX.SpriteRenderer.sortingLayerID = SpriteRenderer.sortingLayerID;

        // We check every physics tick if we can add step up
        if( !wouldBeOutOfBonds && Mathf.Abs(direction) > .25f && Mathf.Abs(lastDisplacement.x) < .01f && state == State.NORMAL && Dragging == null)
        {
            // The check runs only when the player pushes sideways yet moved less than 0.01 last
            // tick, which means they are pressed against something. OnMovement sets direction to
            // -1, 0 or 1, so the 0.25 test only means "any input".
            CheckForAutomaticStepUp();
        }
    }

    /// <summary>
    /// Check if player should elevate automatically (should have a floor against the player and trying to walk against
    /// </summary>
    private void CheckForAutomaticStepUp()
    {
        UpdateRaycastOrigins();
        
        // The ray starts 0.125 ahead of the leading bottom corner and 0.615 above it, then goes
        // down 0.25. A hit therefore means a surface top between 0.365 and 0.615 above the feet;
        // for example, with direction 1 and the corner at (x, y), the ray covers (x+0.125,
        // y+0.615) down to y+0.365.
        Vector2 castPosition = direction < 0 ? raycastOrigins.bottomLeft : raycastOrigins.bottomRight;
        float stepOffset = .615f;
        castPosition += new Vector2(direction * .125f, stepOffset);
        RaycastHit2D climbable = Physics2D.Raycast(castPosition, Vector2.down, .25f, mainCollisionMask);

        if (climbable)
        {
            DraggableObject draggable = climbable.collider.gameObject.GetComponentInParent<DraggableObject>();
            // Draggables that ignore gravity or have nothing below them block the step-up.
            if (draggable != null && (draggable.NotImpactedByGravity || draggable.Collisions.below is false))
            {
                // Avoid climbing when climbing on unstable object
                return;
            }
            
            Animator.SetTrigger("Step_Up");
            // With no ClimbingSpot set, the CLIMBING state here comes from the step-up animation
            // rather than a ladder-style spot.
            currentlyClimbing = null;
            SwitchCharacterControllerState(State.CLIMBING);

            if (!OnAutoClimbUpSFX.IsNull)
            {
                RuntimeManager.PlayOneShotAttached(OnAutoClimbUpSFX, Instance.gameObject);
            }
        }
    }

    public void ResetAllOverrides()
    {
        // All override pairs are read, each override clip is set to null, and the list is applied
        // again, so every clip falls back to the base controller's clip.
        playerOverrides = new List<KeyValuePair<AnimationClip, AnimationClip>>(OverrideAnimator.overridesCount);
        OverrideAnimator.GetOverrides(playerOverrides);
        for (int i = 0; i < playerOverrides.Count; i++)
        {
            playerOverrides[i] = new KeyValuePair<AnimationClip, AnimationClip>(playerOverrides[i].Key, null);
        }
        
        OverrideAnimator.ApplyOverrides(playerOverrides);
    }

    public override void SwitchCharacterControllerState(State s)
    {
        // The player cannot return to NORMAL while a UI window is open and active in the
        // hierarchy; the request is dropped.
        if (s == State.NORMAL && UIManager.Instance.CurrentWindow != null && UIManager.Instance.CurrentWindow.GetGameObject().activeInHierarchy)
        {
            return;
        }
        
        base.SwitchCharacterControllerState(s);
        if (s == State.BLOCKED)
        {
            // The facing direction at the moment of blocking is kept in lastInputedDirection.
            lastInputedDirection = direction;
        }
    }

    private void OnMovement(InputValue value)
    {
        var inputValue = value.Get<Vector2>();

        // Horizontal input is reduced to a sign with a 0.1 dead zone: 0.3 gives 1, -0.05 gives 0.
        direction = (Mathf.Abs(inputValue.x) > 0.1f) ? Mathf.Sign(inputValue.x) : 0;
        if (state == State.NORMAL && Dragging == null)
        { // Split up climbing and movement code from the character controller
            // A vertical input of at least 0.5 tries to start a climb, but only in NORMAL and not
            // while dragging.
            if (Mathf.Abs(inputValue.y) >= 0.5f)
            {
                CheckClimb(inputValue.y);
            }
        }
    }

    private void CheckClimb(float dir)
    {
        if (state == State.CLIMBING)
        {
            return;
        }
        goingUp = dir > 0;

        // ClimbingSpot.Find searches from the bottom-middle ray origin; if it finds nothing, the
        // player stays in NORMAL.
        currentlyClimbing = ClimbingSpot.Find(goingUp, raycastOrigins.bottomMiddle);
        if (currentlyClimbing != null)
        {
            // Movement stops and the state changes before Climb runs, so the spot takes over from
            // a standing, CLIMBING player.
            StopMovement();
            SwitchCharacterControllerState(State.CLIMBING);
            currentlyClimbing.Climb(goingUp, this);
        }
    }
    
    public override void StopMovement()
    {
        if (MinigameController.CurrentMinigame != null && MinigameController.CurrentMinigame.InProgress)
        {
            // During an in-progress BalancingMinigame stop requests are ignored, including the
            // per-tick ones FixedUpdate sends in blocked states.
            if (MinigameController.CurrentMinigame.GetType() == typeof(BalancingMinigame)) return;
        }
        base.StopMovement();
    }

    
    #region InputHandling

    private IEnumerator ShowOutlines()
    {
        yield return new WaitForSeconds(holdTimeBeforeOutlines);
        HoldingInteract = true;
        OnHeldInteract?.Invoke();
    }

    private void StopShowOutlines()
    {
        if (showOutlines != null)
        {
            StopCoroutine(showOutlines);
        }
        // OnReleaseInteract fires even if the hold delay never finished.
        HoldingInteract = false;
        OnReleaseInteract?.Invoke();
    }

    private void OnMainInteract(InputValue value)
    {
        HandleInteractionLogic(value.isPressed);
    }

    private void OnSceneLeftClick(InputValue value)
    {
        if (HUDManager.HoveringHUDElement)
        {
            return;
        }
        HandleInteractionLogic(value.isPressed, true);
    }

    /// <param name="leftClick">Only used with the draggable interaction</param>
    private void HandleInteractionLogic(bool isPressed, bool leftClick = false)
    {
        // Any interact input is ignored while Alt or Ctrl is held.
        if (Keyboard.current.altKey.isPressed || Keyboard.current.ctrlKey.isPressed) return;
        if (isPressed && state == State.USING)
        {
            var target = Instance.lastTargetInteracted;
            var script = target.GetComponent<IUsable>();
            if (script == null)
            {
                Debug.Log("Massive problem happening, we're not detecting even though we're using something");
                return;
            }
            // A press in USING cancels the current use, except for objects whose exact type is
            // Harvestable or Breakable; subclasses of those still get OnCancel.
            if (script.GetType() != typeof(Harvestable) && script.GetType() != typeof(Breakable)) 
                script.OnCancel();
            return;
        }
        
        // Outside NORMAL, any interact input only clears outlines.
        if (state != State.NORMAL)
        {
            StopShowOutlines();
            return;
        }
        
        // Only the interact key starts the outline timer; left clicks never reveal outlines.
        if (isPressed && !leftClick)
        {
            showOutlines = StartCoroutine(ShowOutlines());
        }
        
        if (TargetInteract != null)
        {
            if (isPressed)
            {
                startedInteraction = true;
                TargetInteract.ButtonPrompt.AnimateButton(true);
            }
            else if (startedInteraction)
            {
                startedInteraction = false;
                TargetInteract.ButtonPrompt.AnimateButton(false);
                // The interaction happens on release and uses whatever TargetInteract is at that
                // moment.
                InteractWithTarget(leftClick);
            }
        }
        else if(!isPressed && Dragging)
        {
            // Drop the object if we lose interactible focus while dragging
            Dragging.OnRelease();
        }
        // On release stop showing outlines
        if ((!isPressed) && !leftClick)
        {
            StopShowOutlines();
        }

    }

    /// <param name="fromLeftClick">Used by draggable object to not trigger interaction when holding interact key</param>
    private void InteractWithTarget(bool fromLeftClick)
    {
        // If the interact key was held long enough to show outlines, releasing it only ends the
        // outline display and does not interact.
        if (HoldingInteract && fromLeftClick is false)
        {
            return;
        }
        // The interactable's parent object is taken as the used object, so the interactable must
        // sit under a parent.
        lastTargetInteracted = TargetInteract.transform.parent.gameObject;
        var script = TargetInteract.GetComponentInParent<IUsable>();
        var repairableScript = TargetInteract.GetComponentInParent<IRepairable>();

        // The first matching branch runs, in this order: drop the dragged object, repair when the
        // repairable asks for priority, start NPC dialogue, then a normal use.
        if (objectDragged != null)
        {
            objectDragged.GetComponent<IDraggable>().OnRelease();
        }
        else if (repairableScript != null && repairableScript.PrioritizeInteraction())
        {
            repairableScript.OnRepair();
        }
        else if (targetInteract.GetType() == typeof(NPCInteractable))
        {
            (targetInteract as NPCInteractable)?.TriggerDialogue();
        }
        else if (script != null && script.IsInteractable())
        {
            // Normal interact
            script.OnInteract();
        }
    }

    private void OnRun(InputValue value)
    {
    }

    private void OnJump()
    {
        // Jumping is disabled while the balancing minigame reports the player on the rope.
        if (BalancingMinigame.CurrentBalancingMinigame != null && BalancingMinigame.CurrentBalancingMinigame.IsPlayerOnRope())
        {
            return;
        }
        if (state == State.NORMAL)
            StartJump();
    }

    public string GetLocation()
    {
        // Returns an empty string when the player is in no location.
        return LocatedIn == null ? "" : LocatedIn.name;
    }

    void CheckState()
    {
        // Opening any UI saves whether the player was climbing or dodging and then forces BLOCKED.
        if (UIManager.Instance.State != UIManager.UIState.NONE)
        {
            wasClimbingBeforeSwitch = state == State.CLIMBING;
            wasJumpingBeforeSwitch = state == State.DODGING;
            state = State.BLOCKED;
        }
        else if (DialogueManager.Instance.activeConversation == null)
        {
            // Animator layer 0 is checked: an IDLE state means nothing is left to resume.
            var i = Animator.GetCurrentAnimatorStateInfo(0);
            var normal = i.IsName("IDLE");
            var isSleeping = i.IsName("SLEEP ON FLOOR");
            if (MinigameController.CurrentMinigame != null ||
                MinigameController.hasSkippedCurrentMinigame || isSleeping) return;
            // Resume order is climbing, then using, then dodging, then NORMAL. NORMAL is skipped
            // during timeline or sequence cutscenes.
            if (!normal && wasClimbingBeforeSwitch)
            {
                state = State.CLIMBING;
            }
            else if (!normal && lastTargetInteracted != null)
            {
                state = State.USING;
            }
            else if (!normal && wasJumpingBeforeSwitch)
            {
                state = State.DODGING;
                wasJumpingBeforeSwitch = false;
            }
            else if (!OnPlayableDirectorEvents.InTimelineCutscene && !InCutsceneSequence)
            {
                state = State.NORMAL;
            }
            wasJumpingBeforeSwitch = false;
            UIManager.Instance.ToggleOnScreenUI(true);
        }
    }


    public Quest CanReturnGeneratedQuest(string toNPC)
    {
        foreach (var quest in questJournal.questList)
        {
            // Labels are read as [0] NPC name, [1] item name and [2] required count; the first
            // active match is returned. For example, labels "A", "B", "3" match for NPC "A" when
            // the inventory holds at least 3 of "B". The count goes through int.Parse, which
            // throws if the label is not a number.
            if (quest.GetState() == PixelCrushers.QuestMachine.QuestState.Active && 
                quest.labels.Count >= 3 &&
                quest.labels[0] is not null && 
                quest.labels[0].value == toNPC &&
                GameManager.Instance.PlayerInventory.CheckInventoryForItem(quest.labels[1].value) >= int.Parse(quest.labels[2].value))
            {
                return quest;
            }
        }

        return null;
    }

    public void ReturnGeneratedQuest()
    {
        // Sends "Delivered " plus the returning item to the current conversant through the Quest
        // Machine message system.
        var deliveredIndicator = new StringField("Delivered " + NPCInteractable.ReturningItem);
        var toName = DialogueManager.currentConversant.name;
        MessageSystem.SendMessage(this, deliveredIndicator, toName);
    }

    public void UpdateExhaustedAnimation()
    {
        isExhausted = GameManager.Instance.PlayerStats.Energy.Exhausted;

        // Invert 
        if (isExhausted && OverrideAnimator["Idle"] != exhaustedIdle)
        {
            idleBeforeExhausted = OverrideAnimator["Idle"];
            walkBeforeExhausted = OverrideAnimator["Walk"];
            
            OverrideAnimator["Idle"] = exhaustedIdle;
            OverrideAnimator["Walk"] = exhaustedWalk;
        }
        else if (!isExhausted && OverrideAnimator["Idle"] == exhaustedIdle)
        {
            OverrideAnimator["Idle"] = idleBeforeExhausted;
            OverrideAnimator["Walk"] = walkBeforeExhausted;
        }
    }

    public void PerformHit()
    {
        if (lastTargetInteracted == null)
        {
            return;
        }

        var script = lastTargetInteracted.GetComponent<IHittable>();

        // Does nothing if the last used object has no IHittable.
        script?.GetHit();
    }

    public void Crouch(AnimationClip crouchIdle, AnimationClip crouchWalk)
    {
        // Passing a null idle clip ends crouching and clears both overrides back to the base
        // clips. While crouched, Update keeps running off.
        isCrouched = crouchIdle != null; 
        
        OverrideAnimator["Idle"] = crouchIdle;
        OverrideAnimator["Walk"] = crouchWalk;
    }
    #endregion
    public bool HasPickaxe()
    {
        return GameManager.Instance.PlayerInventory.CheckInventoryForItem("Iron_Pickaxe") > 0;
    }
    public void ReceiveOldTools()   //To call from Dialogue radiant2 : Lua.Run("ReceiveOldTools")
    {
        Item Axe = PlayerInventoryManager.GetItemFromName("Iron_Axe");
        Item Pickaxe = PlayerInventoryManager.GetItemFromName("Iron_Pickaxe");
        // One axe and one pickaxe are added on every call, with no check for ones already owned.
        GameManager.Instance.PlayerInventory.AddItemToPlayerInventory(Axe, 1);
        GameManager.Instance.PlayerInventory.AddItemToPlayerInventory(Pickaxe, 1);
    }

    public void TriggerOxSneeze()
    {
        // Looks for a sibling named "COW" under the player's parent and plays its HIT animation.
        transform.parent.Find("COW").GetComponent<NPCMovementController>().Animator.Play("HIT");
    }
    public string GetAllQuests()
    {
        string res = "";
        foreach (var quest in QuestJournal.questList)
        {
            // Each quest id is followed by "; ", the last one included.
            res += quest.id.value + "; ";
        }

        return res;
    }

    private void OnAddOneItem(InputValue value)
    {
        // Nothing happens when no UI object is selected; otherwise the selected object's
        // ItemButton goes to the delivery selection.
        if (EventSystem.current.currentSelectedGameObject == null) return;
        CustomerDelivery.AddItemToSelection(EventSystem.current.currentSelectedGameObject.GetComponent<ItemButton>());
    }
    
    private void OnRemoveOneItem(InputValue value)
    {
        if (EventSystem.current.currentSelectedGameObject == null) return;
        CustomerDelivery.RemoveItemFromSelection(EventSystem.current.currentSelectedGameObject.GetComponent<ItemButton>());
    }

    private void OnCancelDelivery(InputValue value)
    {
        // The storage UI closes only while a delivery is in progress.
        if (CustomerDelivery.DeliveringItemTo != null)
        {
            UIManager.Instance.StorageUI.CloseUI();
        }
    }

    private void OnDonateSelected(InputValue value)
    {
        CustomerDelivery.DonateSelectedItems();
    }

    private bool cinematicMode;
    private float cinematicSpeed;
    private void CinematicMode(float speed)
    {
        // Outside debug mode only non-positive speeds are accepted, so cinematic mode can be
        // turned off but not on.
        if (!GameManager.Instance.DebugMode && speed > 0) return;

        cinematicSpeed = speed;
        
        // A speed above 0.1 turns on cinematic mode: gravity off, collider disabled and sprite
        // fully transparent. Any lower speed undoes all three.
        cinematicMode = cinematicSpeed > .1f;
        if (cinematicMode)
        {
            DisableVerticalGravity();
        }
        else
        {
            ReactivateVerticalGravity();
        }

        collider2d.enabled = !cinematicMode;

        SpriteRenderer.color = new Color(1f, 1f, 1f, cinematicMode ? 0 : 1);
    }

    private bool IsInVillage()
    {
        // True only when the active scene is named exactly "PlayerVillage".
        return SceneHandler.GetCurrentScene().name == "PlayerVillage";
    }

    
}
