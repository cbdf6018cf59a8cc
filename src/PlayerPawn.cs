/*
 * Drives the player's pawn on a tile map. Input becomes one-tile moves that CanMove gates, and
 * when a step finishes the pawn spends energy, fires a trap, or turns a refused step into an
 * interaction with the tile or pawn ahead. Start defers InitPlayerPawn by a quarter second, and
 * OnSaveDataApplied may run it earlier; the initPerformed flag means only the first call has any
 * effect. The static CartUpgrades string decides, through SetPlayerCart, which animator is active,
 * which biomes are walkable and whether the lantern shows. A held interact button sets up camp
 * after half a second, a short press interacts on release, and moves also lift fog and schedule an
 * interaction prompt once the pawn stops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using DG.Tweening;
using FMODUnity;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;
using UnityEngine;
using State = CharacterController2D.State;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.Tilemaps;
using Light2D = UnityEngine.Rendering.Universal.Light2D;

public class PlayerPawn : PawnController
{
    #region Singleton
    /// <summary>
    /// Awake sets this to the newest pawn. Static members such as CheckEnergyExpenditure and
    /// SuperCartUpgrade read through it, so they need a live pawn.
    /// </summary>
    public static PlayerPawn Instance;
    #endregion

    #region Parameters

    private bool firstFrame = false;

    /// <summary>
    /// Set when the hold coroutine sets up a camp, so the release that follows does not also fire a
    /// short-press interaction.
    /// </summary>
    private bool hasPerformedHold = false;

    #endregion

    #region Cart

    /// <summary>
    /// Semicolon-separated list of unlocked cart upgrades, shared as static state. Every check is a
    /// substring test, so "Cart" matches the "1_Cart" entry.
    /// </summary>
    public static string CartUpgrades = "";

    /// <summary>
    /// In the editor, makes CheckQuestState pass and lets Start fill in a sample upgrade list when
    /// none is set.
    /// </summary>
    [Header("Cart")]
    [SerializeField]
    private bool testCart;

    [SerializeField]
    private Elendow.SpritedowAnimator.SpriteAnimator walkingAnimator, cartAnimator;

    #endregion

    #region Light

    /// <summary>
    /// The lantern targets intensity 0 when TimeOfDay is strictly between turnOffLanternTime and
    /// turnOnLanternTime, and 1 otherwise. With 6 and 18, hour 12 gives 0 and hour 20 gives 1.
    /// </summary>
    [Header("Light")]
    [SerializeField]
    private float turnOffLanternTime = 6;

    [SerializeField]
    private float turnOnLanternTime = 18;

    [SerializeField]
    private Light2D lanternLight;

    /// <summary>
    /// Length in seconds of the intensity fade that CheckLanternLight starts.
    /// </summary>
    [SerializeField]
    private float timeToTurnOn = 1;

    /// <summary>
    /// Non-null only while a fade runs. Its OnComplete clears it, which lets CheckLanternLight
    /// start the next fade.
    /// </summary>
    private Sequence smoothLanternLight;

    #endregion

    #region Interaction Button

    [Header("Interaction Button")]
    [SerializeField]
    private Transform interactionButton;

    [SerializeField]
    private Vector2 interactionButtonOffset;

    /// <summary>
    /// Delay before the prompt appears. MoveForward stops the coroutine, so a move started during
    /// the wait keeps the prompt hidden.
    /// </summary>
    [SerializeField]
    private float timeToWaitBeforeShowingButton = 1;

    #endregion

    #region SFX

    [Header("SFX")]
    [SerializeField]
    private EventReference OnCanMoveSFX;

    [SerializeField]
    private EventReference OnCannotMoveSFX;

    [SerializeField]
    private EventReference OnLowEnergySFX;

    #endregion

    /// <summary>
    /// UI and pawn state captured when the interact button went down. A release only interacts when
    /// both still match, so a press that opened a menu or changed state is not replayed on release.
    /// </summary>
    private UIManager.UIState stateUIOnButtonPress;

    private State stateOnButtonPress;

    /// <summary>
    /// Coroutine handles kept so each coroutine can be stopped before it is restarted.
    /// </summary>
    private Coroutine showButtonCoroutine, holdingInteract;

    private Sequence lowEnergyWarning;

    /// <summary>
    /// True during a forced SlideForward step. It blocks OnMovement and keeps CheckTileInteraction
    /// from interacting with a pawn; PerformOnCompleteMove clears it on a refused step or a normal
    /// landing.
    /// </summary>
    private bool sliding;

    /// <summary>
    /// Last snapped direction from OnMovement. A non-zero value means a direction is held, so
    /// PerformOnCompleteMove chains another step and interact input is ignored.
    /// </summary>
    private Vector2 lastPlayerInput;

    /// <summary>
    /// Biomes CanMove accepts. SetWalkableTiles rebuilds it from the base walkableTiles plus cart
    /// upgrades.
    /// </summary>
    private List<TileSettings.Biome> playerWalkableTiles;

    /// <summary>
    /// Biome and landing flag of the last tile CanMove accepted. CanMove uses them so water and
    /// land only meet through beach tiles or tiles with authorizeLanding.
    /// </summary>
    private TileSettings.Biome lastBiome;

    private bool lastAuthorizeLanding;

    private bool initPerformed = false;

    public TileSettings.Biome CurrentBiome { get; private set; }

    public static bool CheckCart(string upgrade)
    {
        return CartUpgrades.Contains(upgrade);
    }

    public Sequence CurrentMove => currentMove;

    public Sequence CurrentWarning => lowEnergyWarning;

    /// <summary>
    /// Returns whichever animator SetPlayerCart left active in the hierarchy.
    /// </summary>
    public override Elendow.SpritedowAnimator.SpriteAnimator PawnAnimator
    {
        get { return cartAnimator.gameObject.activeInHierarchy ? cartAnimator : walkingAnimator; }
    }

    /// <summary>
    /// True while the interact button is held. OnMovement starts no moves during a hold.
    /// </summary>
    bool startedHoldingInteraction = false;

    public static PawnController LastTargetPawn;

    public static event PlayerStartedMove OnPlayerStartedMove;

    public static FerryPawn InFerry;

    public Pathfinding.SingleNodeBlocker Blocker { get { return blocker; } }
    public delegate void PlayerStartedMove();



    #region Unity Functions
    /// <summary>
    /// Destroys any older pawn object so Instance points at this one. The pawn starts BLOCKED, so
    /// input is ignored until InitPlayerPawn sets NORMAL.
    /// </summary>
    public override void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(Instance.gameObject);
        }

        Instance = this;

        base.Awake();

        State = State.BLOCKED;
    }

    public override void Start()
    {
        base.Start();
        LastOrientation = new Vector2(0, -1);

        SetAnimationState(false);

        showButtonCoroutine = StartCoroutine(ShowInteractionButton());

        // Both subscriptions are undone in OnDestroy.
        MapManager.OnCampAction += SetPlayerCart;

        UIManager.OnUIStateChanged += ResetPlayerInput;

        if (Application.isEditor && testCart && CartUpgrades == "")
        {
            CartUpgrades = $"1_Cart;3_Floating_Hull;5_Chained_Wheels";
        }

        // Runs 0.25 s later. If save data was applied first, initPerformed makes this call return
        // at once.
        Invoke("InitPlayerPawn", 0.25f);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        UIManager.OnUIStateChanged -= ResetPlayerInput;
        MapManager.OnCampAction -= SetPlayerCart;
        // Hides the cart icons on the HUD when this pawn goes away.
        UIManager.Instance.InSceneHUD.ShowCartIcons(false);
    }
    #endregion

    #region Cheats


    /// <summary>
    /// Grants the full upgrade string or clears it, then reapplies the cart so animators, walkable
    /// biomes and lantern update at once.
    /// </summary>
    public static void SuperCartUpgrade(bool upgrade)
    {
        CartUpgrades = upgrade ? $"1_Cart;2_Lantern;3_Floating_Hull;4_Improved_Gear;5_Chained_Wheels;6_Diving_Bell" : "";
        Instance.SetPlayerCart();
    }

    #endregion
    private void LateUpdate()
    {
        // Skipped while time is stopped, so no lantern fade starts during a pause.
        if (Time.timeScale > 0)
        {
            CheckLanternLight();
        }

        // While riding a ferry, the pawn is pinned to the ferry's position every frame, after
        // Update has moved things.
        if (InFerry != null)
        {
            transform.position = InFerry.transform.position;
        }
    }

    public override void ApplyData(string s)
    {
        base.ApplyData(s);
        // A pending override replaces the loaded CurrentPosition once, then the flag is cleared so
        // later loads are unaffected.
        if (MapCacheManipulation.HasOverridenPlayerPos)
        {
            CurrentPosition = new Vector3Int(MapCacheManipulation.OverridenPlayerPos.x, MapCacheManipulation.OverridenPlayerPos.y, 0);
            MapCacheManipulation.HasOverridenPlayerPos = false;
        }
    }

    /// <summary>
    /// Runs init, then seeds CurrentBiome, lastBiome and lastAuthorizeLanding from the tile under
    /// the pawn, so the first CanMove applies the water-and-land rule from the real starting tile.
    /// </summary>
    protected override void OnSaveDataApplied()
    {
        base.OnSaveDataApplied();
        InitPlayerPawn();
        CurrentBiome = lastBiome = MapManager.TilesData[MapManager.GetTile(CurrentPosition)].tileBiome;
        lastAuthorizeLanding = MapManager.TilesData[MapManager.GetTile(CurrentPosition)].authorizeLanding;
        MusicAndAmbiancePlayer.UpdateMapSFX();
    }

    private void InitPlayerPawn()
    {
        if (initPerformed)
            return;
        initPerformed = true;
        // Snaps the transform onto the integer tile and keeps its z.
        transform.position = new Vector3Int(CurrentPosition.x, CurrentPosition.y, (int)transform.position.z);
        SetPlayerCart();
        State = State.NORMAL;
    }

    private void OnMovement(InputValue value)
    {
        if (UIManager.Instance.State != UIManager.UIState.NONE || State != State.NORMAL || sliding)
        {
            return;
        }

        //Get the axis that have the biggest values
        Vector2 input = value.Get<Vector2>();
        // Snaps input to one axis, and x wins: (0.7, 0.9) becomes (1, 0) and (0.3, -0.8) becomes
        // (0, -1). Anything within 0.5 on both axes becomes zero, which acts as a release.
        input.x = Mathf.Abs(input.x) > 0.5f ? Mathf.Sign(input.x) : 0;
        input.y = input.x == 0 && Mathf.Abs(input.y) > 0.5f ? Mathf.Sign(input.y) : 0;

        //Verify that the input has changed
        if (lastPlayerInput == input)
        {
            return;
        }

        // A zero input is stored too, so letting go stops PerformOnCompleteMove from chaining the
        // next step.
        lastPlayerInput = input;

        //Start moving to the input
        if (!startedHoldingInteraction)
        {
            // Starts a move only when none is running. Otherwise the stored input is picked up
            // when the current move completes.
            if (currentMove == null || !currentMove.IsActive())
            {
                if (lastPlayerInput.x != 0 || lastPlayerInput.y != 0)
                {
                    MoveForward(lastPlayerInput);
                }
            }
        }
    }

    /// <summary>
    /// canMove is recomputed from CanMove for the adjacent tile before the base move runs, and fog
    /// around the target is lifted first, so tiles are revealed as the step begins.
    /// </summary>
    protected override void MoveForward(Vector2 orientation, bool canMove = true)
    {
        //Stop showing button
        if (showButtonCoroutine != null)
        {
            StopCoroutine(showButtonCoroutine);
        }
        interactionButton.gameObject.SetActive(false);

        // Orientation is a unit axis vector, so the target is the neighbouring tile: from (3,4)
        // facing (0,-1) it is (3,3).
        Vector3Int target = new Vector3Int(CurrentPosition.x + (int)orientation.x, CurrentPosition.y + (int)orientation.y, 0);

        CheckTilesSurroundingPlayer(target, false);

        canMove = CanMove(target, out TileBase tile);
        base.MoveForward(orientation, canMove);

        if (canMove)
        {
            // CurrentBiome changes only on an allowed step, using the tile CanMove returned.
            CurrentBiome = MapManager.TilesData[tile].tileBiome;
        }

        OnPlayerStartedMove?.Invoke();

        //SFX
        RuntimeManager.PlayOneShot(canMove ? OnCanMoveSFX : OnCannotMoveSFX);
        // At 20 energy or below, every step attempt, allowed or not, flashes the sprite.
        if (GameManager.Instance.PlayerStats.Energy.CurrentEnergy <= 20)
        {
            FlashLowEnergyWarning();
        }
    }

    /// <summary>
    /// Kills any running flash first, so repeated steps restart it instead of stacking. During a
    /// pass-out the old flash is killed and no new one starts.
    /// </summary>
    private void FlashLowEnergyWarning()
    {
        lowEnergyWarning?.Kill();
        if(PassOutSystem.PassingOut)
        {
            return;
        }
        lowEnergyWarning = DOTween.Sequence();
        // Half a second in all: 0.25 s to red, then 0.25 s back to white.
        lowEnergyWarning.Append(PawnAnimator.SpriteRenderer.DOColor(Color.red, 0.25f));
        lowEnergyWarning.Append(PawnAnimator.SpriteRenderer.DOColor(Color.white, 0.25f));

        //SFX
        RuntimeManager.PlayOneShot(OnLowEnergySFX);
    }

    /// <summary>
    /// Ignored while Alt or Ctrl is down, while a direction is held, or while a move is running.
    /// </summary>
    private void OnMainInteract(InputValue value)
    {
        if (Keyboard.current.altKey.isPressed || Keyboard.current.ctrlKey.isPressed)
            return;

        if (lastPlayerInput != Vector2.zero || currentMove != null && currentMove.IsActive())
        {
            return;
        }

        RegisterButtonPress(value.isPressed);
    }
    /// <summary>
    /// Mouse version of the interact press. It is also refused during conversations or open UI, and
    /// it first turns the pawn toward the click so the press targets that side.
    /// </summary>
    private void OnSceneLeftClick(InputValue value)
    {
        if (lastPlayerInput != Vector2.zero || DialogueManager.IsConversationActive || UIManager.Instance.State != UIManager.UIState.NONE || (currentMove != null && currentMove.IsActive()))
        {
            return;
        }

        SetPlayerOrientation();
        RegisterButtonPress(value.isPressed);

    }
    /// <summary>
    /// Splits the screen around its centre with a dead zone: left or right wins beyond 50 px, then
    /// up needs 75 px above centre and down 25 px below. On 1920x1080, a click at (940, 700) is
    /// inside the x band and 160 px above centre, so the pawn faces up. Clicks inside the box keep
    /// the current facing.
    /// </summary>
    private void SetPlayerOrientation()
    {
        Vector2 mousePosition = Mouse.current.position.ReadValue();
        Vector2 targetOrientation = LastOrientation;
        float middleXPos = Screen.width / 2f;
        float middleYPos = Screen.height / 2f;

        if (mousePosition.x <= middleXPos - 50)
        {
            targetOrientation = new Vector2(-1, 0);
        }
        else if (mousePosition.x >= middleXPos + 50)
        {
            targetOrientation = new Vector2(1, 0);

        }
        else if (mousePosition.y >= middleYPos + 75)
        {
            targetOrientation = new Vector2(0, 1);
        }
        else if (mousePosition.y <= middleYPos - 25)
        {
            targetOrientation = new Vector2(0, -1);
        }

        // An unchanged facing returns early and leaves the animation alone.
        if (targetOrientation == LastOrientation)
        {
            return;
        }

        LastOrientation = targetOrientation;

        SetAnimationState(false);
    }

    /// <summary>
    /// Handles both edges of the interact button. The snapshot is taken on press before the UI and
    /// state guard, so a release can compare against it even when the press itself was rejected.
    /// </summary>
    public void RegisterButtonPress(bool isPressed)
    {
        startedHoldingInteraction = isPressed;
        if (isPressed)
        {
            stateUIOnButtonPress = UIManager.Instance.State;
            stateOnButtonPress = State;
        }

        if (UIManager.Instance.State != UIManager.UIState.NONE || State != State.NORMAL)
        {
            return;
        }

        // Re-derives CurrentPosition by rounding the transform, so the target is the tile in front
        // of where the pawn actually stands.
        CurrentPosition = new Vector3Int(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.y), 0);
        Vector3Int targetPos = new Vector3Int(CurrentPosition.x + (int)LastOrientation.x, CurrentPosition.y + (int)LastOrientation.y, 0);

        if (isPressed)
        {
            hasPerformedHold = false;
            if (holdingInteract != null)
            {
                StopCoroutine(holdingInteract);
            }
            // A press restarts the hold timer. If it runs out before release, HoldButtonInteract
            // sets up camp.
            holdingInteract = StartCoroutine(HoldButtonInteract(targetPos));
        }
        else
        {
            // A release counts as a short press only if no hold fired and neither UI nor pawn
            // state changed since the press. The pending hold is stopped so no camp is set up as
            // well.
            if (!hasPerformedHold && stateUIOnButtonPress == UIManager.Instance.State && stateOnButtonPress == State)
            {
                if (holdingInteract != null)
                {
                    StopCoroutine(holdingInteract);
                }

                ReleaseButtonInteract(targetPos);
            }
        }
    }

    /// <summary>
    /// Forces one step in the facing direction. The running move is killed and held input is
    /// dropped so the slide does not chain into player input, and sliding blocks OnMovement until a
    /// later step clears it.
    /// </summary>
    public void SlideForward()
    {
        currentMove?.Kill();
        sliding = true;
        lastPlayerInput = Vector2.zero;
        MoveForward(new Vector2(LastOrientation.x, LastOrientation.y));
    }

    /// <summary>
    /// After 0.5 s of holding, sets up camp on the facing tile if no pawn stands there. Clearing
    /// startedHoldingInteraction lets a direction held during the hold start a move at once.
    /// </summary>
    IEnumerator HoldButtonInteract(Vector3Int targetPos)
    {
        currentMove?.Kill();
        // Kills the running move first, so a hold stops the pawn.
        yield return new WaitForSeconds(0.5f);

        if (MapManager.Instance.MapInfo.CheckPawnOnTile(targetPos) == null)
        {
            hasPerformedHold = true;
            MapManager.Instance.SetupCamp(targetPos);
            startedHoldingInteraction = false;
            if (currentMove == null || !currentMove.IsActive())
            {
                if (lastPlayerInput.x != 0 || lastPlayerInput.y != 0)
                {
                    MoveForward(lastPlayerInput);
                }
            }
        }
    }

    /// <summary>
    /// TERRAFORM, VISIT and PORTAL tiles are handled in the switch and return. Tiles with no flag
    /// or another flag fall through to the pawn standing on the target.
    /// </summary>
    private void ReleaseButtonInteract(Vector3Int targetPos)
    {
        // A tile that is still animating cannot be interacted with.
        if (MapManager.TilesBeingAnimated.Contains(targetPos))
            return;

        var interactedTileBase = MapManager.GetTile(targetPos);
        if ((interactedTileBase != null && MapManager.TilesData.ContainsKey(interactedTileBase) && MapManager.TilesData[interactedTileBase].interactions != TileSettings.InteractionFlags.NONE))
        {
            switch (MapManager.TilesData[interactedTileBase].interactions)
            {
                case TileSettings.InteractionFlags.TERRAFORM:
                    // Places the radial menu over the tile in screen space, offset by half a tile
                    // on both axes.
                    UIManager.Instance.RadialItemSelector.transform.position = Camera.main.WorldToScreenPoint(targetPos + new Vector3(0.5f, 0.5f));

                    var tileSettings = MapManager.TilesData[interactedTileBase];
                    //CHECK IF UPGRADE IS THERE
                    if (tileSettings.tileBiome == TileSettings.Biome.WATER && !CheckCart("Diving_Bell"))
                    {
                        // Terraforming a water tile needs the Diving_Bell upgrade.
                        WorldUIManager.Instance.AddAlertToShow(DialogueManager.GetLocalizedText("Cart_Upgrade_Required_Text"), null, Alert.AlertType.ERROR, null, true);
                        return;
                    }

                    //CHECK IF PLAYER HAS RESSOURCES
                    if (tileSettings.resourcesNeeded != null && !CheckHasExtraResources(tileSettings.resourcesNeeded))
                    {
                        // The name starts as the localized text for the required item. Any
                        // non-empty resourcesNeeded switches it to the generic resources text, and
                        // if localization handed back the raw key, a default item text is used
                        // instead.
                        var item = DialogueManager.GetLocalizedText(tileSettings.itemRequiredToTerraform.ToString() + "_Text");
                        if (tileSettings.resourcesNeeded.Length > 0)
                        {
                            item = DialogueManager.GetLocalizedText("RESOURCES_Text");
                        }
                        if( item == tileSettings.itemRequiredToTerraform.ToString()+ "_Text")
                        {
                            item = DialogueManager.GetLocalizedText("DEFAULT_ITEM_Text");
                        }
                        // The chosen name goes through localization once more before it fills
                        // {TYPE}.
                        var message = DialogueManager.GetLocalizedText("Missing_Item_Text").Replace("{TYPE}", DialogueManager.GetLocalizedText(item));
                        WorldUIManager.Instance.AddAlertToShow(message, null, Alert.AlertType.ERROR, null, true);
                        return;
                    }

                    // The click event terraforms with DEFAULT and is passed to whichever
                    // OpenRadialMenu overload runs below.
                    UnityEvent clickEvent = new UnityEvent();
                    clickEvent.AddListener(() => MapManager.Instance.TerraformLastInteractedTile(Item.ItemType.DEFAULT));
                    if (tileSettings.appropriateItems != null && tileSettings.appropriateItems.Length > 0)
                    {
                        UIManager.Instance.RadialItemSelector.OpenRadialMenu(tileSettings.appropriateItems, tileSettings.requiresEnchantedItem, clickEvent);
                    }
                    else
                    {
                        // With no item list and no required item, the tile terraforms at once with
                        // RESOURCE and no menu opens.
                        if (tileSettings.itemRequiredToTerraform == Item.ItemType.DEFAULT)
                        {
                            MapManager.Instance.TerraformLastInteractedTile(Item.ItemType.RESOURCE);
                            return;
                        }
                        UIManager.Instance.RadialItemSelector.OpenRadialMenu(tileSettings.itemRequiredToTerraform, tileSettings.requiresEnchantedItem, clickEvent);
                    }
                    return;
                case TileSettings.InteractionFlags.VISIT:
                    MapManager.Instance.VisitTile(targetPos);
                    return;
                case TileSettings.InteractionFlags.PORTAL:
                    UsePortal(MapManager.TilesData[interactedTileBase], targetPos);
                    return;
            }
        }

        // Reached for tiles without a handled interaction. The pawn on the target tile, if any,
        // reacts.
        var pawnOnTile = MapManager.Instance.MapInfo.CheckPawnOnTile(targetPos);
        if (pawnOnTile != null)
        {
            pawnOnTile.ActionOnInteract();
        }
    }

    /// <summary>
    /// Checks that the player stands at the offset required for the tile variant t. The offset is
    /// player minus target, so a player at (5,5) with a target at (5,6) gives (0,-1). The variant's
    /// index in tiles picks its entry in requiredPosPerBase, and a null or empty list means any
    /// position passes.
    /// </summary>
    public bool CheckRequiredPosition(Vector3Int targetPos, TileBase t, TileSettings tileSettings)
    {
        if (tileSettings.requiredPosPerBase == null || tileSettings.requiredPosPerBase.Length <= 0)
        {
            return true;
        }
        Vector3Int currentTilePos = CurrentPosition - targetPos;
        var baseIndex = Array.IndexOf(tileSettings.tiles, t);
        var posNeededForTarget = tileSettings.requiredPosPerBase[baseIndex];
        return currentTilePos.x == posNeededForTarget.x && currentTilePos.y == posNeededForTarget.y;
    }

    protected override void PerformOnCompleteMove(Vector2 orientation, bool canMove, TileBase targetTile)
    {
        base.PerformOnCompleteMove(orientation, canMove, targetTile);

        // With no tile at the target nothing more happens: no chaining and no prompt.
        if (targetTile == null)
        {
            return;
        }

        var tileSetting = MapManager.TilesData[targetTile];
        //If canMove
        if (canMove)
        {
            //Spend energy
            if (CheckEnergyExpenditure(tileSetting))
            {
                // Energy is spent only on foot, because CheckEnergyExpenditure tests the walking
                // animator, so cart steps cost nothing.
                GameManager.Instance.PlayerStats.SpendEnergy(tileSetting.energyToSpend);
            }
            //Verify if on trap
            if (tileSetting.interactions == TileSettings.InteractionFlags.TRAP)
            {
                // A trap runs its Lua and skips the reset below, so any slide or BLOCKED state
                // stays as it was.
                Lua.Run(tileSetting.trapToTrigger);
            }
            else if (sliding || (State == State.BLOCKED && !PassOutSystem.PassingOut))
            {
                // Landing ends a slide and leaves BLOCKED unless a pass-out is in progress. Held
                // input is dropped, so the player must press again.
                State = State.NORMAL;
                sliding = false;
                lastPlayerInput = Vector2.zero;
            }
            DailyRecap.AddRecapEntry(RecapCategory.RecapType.Tiles);
        }
        //Else check if tile is interactible
        else
        {
            // A refused step drops held input, so bumping into something never repeats.
            lastPlayerInput = Vector2.zero;
            // Walking into a visit or portal tile triggers it here, without the button.
            CheckTileInteraction(ref tileSetting);
            if (sliding && State == State.BLOCKED)
            {
                State = State.NORMAL;
            }
            sliding = false;
        }

        MapManager.Instance.NotifyPawnsOfUpdate();

        // If a direction is still held, the next step starts at once and the prompt is skipped.
        // Otherwise the prompt is scheduled.
        if (Mathf.Abs(lastPlayerInput.x) > 0.1f || Mathf.Abs(lastPlayerInput.y) > 0.1f)
        {
            MoveForward(lastPlayerInput);
            return;
        }

        showButtonCoroutine = StartCoroutine(ShowInteractionButton());
    }

    #region Tile Functions
    /// <summary>
    /// Reads through Instance and is true only while the walking animator is active.
    /// </summary>
    private static bool CheckEnergyExpenditure(TileSettings tileSetting)
    {
        return Instance.walkingAnimator.gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Runs when a step is refused. A VISIT or PORTAL tile in front fires on the bump; otherwise,
    /// unless sliding, the pawn on that tile is interacted with.
    /// </summary>
    private void CheckTileInteraction(ref TileSettings tileSetting)
    {
        Vector3Int targetPosition = new Vector3Int(CurrentPosition.x + (int)LastOrientation.x, CurrentPosition.y + (int)LastOrientation.y, 0);

        //Check if we are interacting with an animating tile
        if (MapManager.TilesBeingAnimated.Contains(targetPosition))
        {
            return;
        }

        if (tileSetting.interactions == TileSettings.InteractionFlags.VISIT)
        {
            MapManager.Instance.VisitTile(targetPosition);
            return;
        }

        if (tileSetting.interactions == TileSettings.InteractionFlags.PORTAL)
        {
            UsePortal(tileSetting, targetPosition);
            return;
        }

        if (sliding)
        {
            return;
        }

        MapManager.Instance.MapInfo.CheckPawnOnTile(targetPosition)?.ActionOnInteract();
    }

    /// <summary>
    /// A Lua condition, wrapped as return (...), must be true or the portal is ignored. The exit is
    /// the entry after portalPos in linkedPortals and wraps around, so with three portals index 2
    /// leads to index 0.
    /// </summary>
    private void UsePortal(TileSettings tileSettings, Vector3Int portalPos)
    {
        if (!string.IsNullOrEmpty(tileSettings.luaCondition))
        {
            if (!Lua.Run("return (" + tileSettings.luaCondition + ")").asBool)
            {
                return;
            }
        }

        // BLOCKED lasts for the whole teleport, so input is ignored until the second animation
        // completes.
        State = State.BLOCKED;
        lastPlayerInput = Vector2.zero;
        Vector3Int linkedPortal = Vector3Int.zero;
        for (int i = 0; i < tileSettings.linkedPortals.Length; i++)
        {
            if (portalPos == tileSettings.linkedPortals[i])
            {
                linkedPortal = tileSettings.linkedPortals[(i + 1) % tileSettings.linkedPortals.Length];
            }
        }
        // The exit's neighbours are tried in the order up, right, down, left. The first one
        // CanMove accepts is the landing tile, and that call also records its biome as lastBiome.
        var validPositions = new Vector3Int[]
        {
            linkedPortal + new Vector3Int(0,1,0),
            linkedPortal + new Vector3Int(1,0,0),
            linkedPortal + new Vector3Int(0,-1,0),
            linkedPortal + new Vector3Int(-1,0,0),
        };
        foreach (var pos in validPositions)
        {
            if (CanMove(pos, out _))
            {
                RuntimeManager.PlayOneShot("event:/Actions/World Map/World Map Teleportation");
                // The first animation plays out, then the camera moves over 1 s, fog is lifted
                // around the landing tile and the pawn is placed there. A second animation of 0.75
                // then plays before NORMAL returns.
                PlayVerticalAnimation(false, pos).OnComplete(() =>
                {
                    transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z);
                    CameraManager.Instance.SlowlyMoveActiveCameraToPosition(new Vector2(pos.x + 0.5f, pos.y), 1f);
                    CheckTilesSurroundingPlayer(pos, false);
                    transform.position = new Vector3(pos.x, pos.y, transform.position.z);

                    PlayVerticalAnimation(true, pos, 0.75f).OnComplete(() =>
                    {
                        State = State.NORMAL;
                        transform.position = new Vector3(pos.x, pos.y, transform.position.z);
                    });
                });
                return;
            }
        }
        //No valid position were found, return to normal
        State = State.NORMAL;
    }

    #endregion

    /// <summary>
    /// Subscribed to UI state changes, so a direction held when a menu opens does not keep chaining
    /// steps.
    /// </summary>
    public void ResetPlayerInput()
    {
        lastPlayerInput = Vector2.zero;
    }


    /// <summary>
    /// Teleports the player to the target position WITHOUT animation and verifying if there is no pawn, USE WISELY
    /// </summary>
    /// <param name="pos"></param>
    public void OverrideCurrentPos(Vector3Int pos)
    {
        // Only the logical tile changes; the transform stays where it is.
        CurrentPosition = new Vector3Int(pos.x, pos.y, 0);
    }

    /// <summary>
    /// All-or-nothing: fails on the first item whose count is below the quantity needed, and an
    /// empty list passes.
    /// </summary>
    private bool CheckHasExtraResources(ItemQuantityCombo[] resourcesList)
    {
        foreach (var resource in resourcesList)
        {
            if (GameManager.Instance.PlayerInventory.CheckInventoryForItem(resource.item) < resource.quantity)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Refuses tiles holding a pawn, unknown tiles, biomes outside playerWalkableTiles, visit,
    /// terraform and portal tiles, and tiles still animating. Leaving water for land other than
    /// beach needs the new tile to authorize landing, and entering water from such land needs the
    /// last tile to have authorized it. An accepted tile updates lastBiome, so each call has side
    /// effects.
    /// </summary>
    public override bool CanMove(Vector3Int pos, out TileBase correspondingTile)
    {
        correspondingTile = MapManager.GetTile(pos);

        //Check if pawn is on tile
        if (MapManager.Instance.MapInfo.CheckPawnOnTile(pos) != null)
        {
            return false;
        }

        var canMove = correspondingTile != null && MapManager.TilesData.ContainsKey(correspondingTile) && playerWalkableTiles.Contains(MapManager.TilesData[correspondingTile].tileBiome)
            && MapManager.TilesData[correspondingTile].interactions != TileSettings.InteractionFlags.VISIT
            && MapManager.TilesData[correspondingTile].interactions != TileSettings.InteractionFlags.TERRAFORM
            && MapManager.TilesData[correspondingTile].interactions != TileSettings.InteractionFlags.PORTAL
            && !MapManager.TilesBeingAnimated.Contains(pos);
        if (canMove)
        {
            if (lastBiome == TileSettings.Biome.WATER && (MapManager.TilesData[correspondingTile].tileBiome is not (TileSettings.Biome.BEACH or TileSettings.Biome.WATER) && !MapManager.TilesData[correspondingTile].authorizeLanding))
            {
                canMove = false;
            }
            else if (MapManager.TilesData[correspondingTile].tileBiome == TileSettings.Biome.WATER && (lastBiome is not (TileSettings.Biome.BEACH or TileSettings.Biome.WATER) && !lastAuthorizeLanding))
            {
                canMove = false;
            }
        }

        if (canMove)
        {
            lastBiome = MapManager.TilesData[correspondingTile].tileBiome;
            lastAuthorizeLanding = MapManager.TilesData[correspondingTile].authorizeLanding;
        }

        return canMove;
    }

    /// <summary>
    /// Hides the prompt, waits, then shows it over the facing tile if that tile has any interaction
    /// other than NONE or TRAP.
    /// </summary>
    private IEnumerator ShowInteractionButton()
    {
        interactionButton.gameObject.SetActive(false);
        yield return new WaitForSeconds(timeToWaitBeforeShowingButton);
        Vector3Int targetPos = new Vector3Int(Mathf.FloorToInt(CurrentPosition.x + LastOrientation.x), Mathf.FloorToInt(CurrentPosition.y + LastOrientation.y), 0);

        var tile = MapManager.GetTile(targetPos);
        if (tile != null && MapManager.TilesData.ContainsKey(tile) && MapManager.TilesData[tile].interactions != TileSettings.InteractionFlags.NONE && MapManager.TilesData[tile].interactions != TileSettings.InteractionFlags.TRAP)
        {
            // interactionButtonOffset is added to the tile coordinates, and the prompt keeps its
            // own z.
            interactionButton.position = new Vector3(targetPos.x + interactionButtonOffset.x, targetPos.y + interactionButtonOffset.y, interactionButton.position.z);
            interactionButton.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Builds a fresh copy so the base walkableTiles list is never changed. Chained_Wheels adds
    /// snow whether or not the cart is in use, while Floating_Hull adds water only in the cart.
    /// </summary>
    private void SetWalkableTiles(bool inCart)
    {
        playerWalkableTiles = new List<TileSettings.Biome>(walkableTiles);
        if (CartUpgrades.Contains("Chained_Wheels"))
        {
            playerWalkableTiles.Add(TileSettings.Biome.SNOW);
        }
        if (inCart && CartUpgrades.Contains("Floating_Hull"))
        {
            playerWalkableTiles.Add(TileSettings.Biome.WATER);
        }
    }

    public void SetPlayerCart()
    {
        // Cart mode needs the Cart upgrade, MapManager.TileBeforeCamp unset, and CheckQuestState.
        bool carting = CartUpgrades.Contains("Cart") && MapManager.TileBeforeCamp == null && CheckQuestState();

        lanternLight.gameObject.SetActive(carting && CartUpgrades.Contains("Lantern"));
        var timeOfDay = TimeManager.Instance.TimeOfDay;
        // Intensity snaps to the current hour here with no fade; CheckLanternLight handles changes
        // after that.
        lanternLight.intensity = (timeOfDay > turnOffLanternTime && timeOfDay < turnOnLanternTime) ? 0 : 1;
        cartAnimator.gameObject.SetActive(carting);
        walkingAnimator.gameObject.SetActive(!carting);
        SetWalkableTiles(carting);
        SetAnimationState(false);
        UIManager.Instance.InSceneHUD.ShowCartIcons(carting);
    }

    private bool CheckQuestState()
    {
        if (Application.isEditor && testCart)
            return true;

        // The cart is allowed once FixingBridge has succeeded and while SurviveSorrowValley is not
        // active.
        return QuestMachine.GetQuestState("FixingBridge") == QuestState.Successful && QuestMachine.GetQuestState("SurviveSorrowValley") != QuestState.Active;
    }

    /// <summary>
    /// Starts a fade only when intensity is away from its target and no fade is running: toward 0
    /// when intensity is at least 0.1, toward 1 when it is at most 0.9. It runs even when the
    /// lantern object is inactive.
    /// </summary>
    private void CheckLanternLight()
    {
        var timeOfDay = TimeManager.Instance.TimeOfDay;
        var targetValue = timeOfDay > turnOffLanternTime && timeOfDay < turnOnLanternTime;
        if ((targetValue && lanternLight.intensity < 0.1f) || (!targetValue && lanternLight.intensity > 0.9f) || smoothLanternLight != null)
        {
            return;
        }
        smoothLanternLight = DOTween.Sequence();
        smoothLanternLight.Append(DOTween.To(() => lanternLight.intensity, x => lanternLight.intensity = x, targetValue ? 0 : 1, timeToTurnOn)).OnComplete(() => smoothLanternLight = null);
    }

    #region Fog Of War
    /// <summary>
    /// Reveals a square of side 2*FieldOfView+1 centred on posToCheck, minus its four corners; with
    /// FieldOfView 2 that is 25 - 4 = 21 tiles. Clouds are lifted only when isInit is false, so
    /// init can record tiles without the lift call.
    /// </summary>
    public void CheckTilesSurroundingPlayer(Vector3Int posToCheck, bool isInit)
    {
        for (int y = posToCheck.y - FieldOfView; y <= posToCheck.y + FieldOfView; y++)
        {
            for (int x = posToCheck.x - FieldOfView; x <= posToCheck.x + FieldOfView; x++)
            {
                if (y == posToCheck.y - FieldOfView && x == posToCheck.x - FieldOfView)
                {
                    continue;
                }
                else if (y == posToCheck.y - FieldOfView && x == posToCheck.x + FieldOfView)
                {
                    continue;
                }
                else if (y == posToCheck.y + FieldOfView && x == posToCheck.x - FieldOfView)
                {
                    continue;
                }
                else if (y == posToCheck.y + FieldOfView && x == posToCheck.x + FieldOfView)
                {
                    continue;
                }

                Vector3Int tilePos = new Vector3Int(x, y, 0);
                // Tiles already revealed are skipped, so each tile's cloud is lifted at most once.
                if (!MapManager.Instance.RevealedTilePositions.Contains(tilePos))
                {
                    MapManager.Instance.RevealedTilePositions.Add(tilePos);
                    if (!isInit)
                        MapManager.Instance.CloudCover.LiftCloud(tilePos,false);
                    
                }
            }
        }
    }

    /// <summary>
    /// Shared radius in tiles for the fog reveal.
    /// </summary>
    public static int FieldOfView = 2;
    #endregion

}
