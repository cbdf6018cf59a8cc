/*
 * Base behaviour for station minigames, holding the shared lifecycle that subclasses extend and
 * call through base. Awake resolves the player marker, UI, camera and interactable from children.
 * PrepareForStart blocks the player, switches input to the "Minigame" action map, hides the
 * station's interactable and registers this as the current minigame. StartMinigame starts the
 * optional timer and loop sound, and EndMinigame reverses those steps. Subclasses write result
 * between PrepareForStart, which resets it to 0, and EndMinigame.
 */
using System.Collections;
using Cinemachine;
using DG.Tweening;
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Calss that define what a Minigame is and how to manipulate it. A minigame is trigger to open menus, interact with the player or perform other actions, without ever being completed.
/// THINK OF THE MINIGAME NOT AS A GAME, BUT AS AN INTERFACE.
/// </summary>
public class Minigame : MonoBehaviour, IUsable
{
    public enum InputType
    {
        Simple,
        Directional,
        Dual,
    }
    public InputType inputType;

    public HUDManager.Visibility hudVisibility;

    [Header("Sound Settings")]
    public EventReference onCorrectInputSFX;
    public EventReference onWrongInputSFX;
    public EventReference loopSFX;
    protected FMOD.Studio.EventInstance SFXInstance;

    [Header("Minigame")]
    public Interactable MinigameInteractable;
    protected GameObject interactableButton;
    protected GameObject indicators;
    /// <summary>
    /// Holds the interaction button's visibility from before the minigame, restored at the end and
    /// after a skip.
    /// </summary>
    protected bool previousInteractableStatus;

    protected int difficulty;

    protected bool inProgress;
    protected Animator playerAnimator;

    [SerializeField]
    protected Transform playerPosition;
    [SerializeField]
    protected GameObject minigameUI;
    protected ButtonPrompt instructionsButtonPrompt;

    protected int result;

    [Header("Minigame")]
    [SerializeField] protected Sprite minigameArtwork;
    /// <summary>
    /// Length in seconds of the countdown; 0 disables the timer.
    /// </summary>
    [SerializeField] protected float timer;
    private Coroutine timerCoroutine;

    protected FMOD.Studio.EventInstance loopSFXPlaying;

    protected CinemachineVirtualCamera minigameCamera;
    /// <summary>
    /// Refreshed from the village every time the component is enabled.
    /// </summary>
    public int ForgeLevel { get; private set; }

    protected bool cancelingMinigame;


    public bool PreviousInteractableStatus
    {
        // Lets other code replace the button visibility that EndMinigame and AnimateSkip will
        // restore.
        set { previousInteractableStatus = value; }
    }

    public GameObject InteractionButton
    {
        get
        {
            return interactableButton;
        }
    }

    public GameObject Indicators
    {
        get
        {
            return indicators;
        }
    }

    public virtual void Awake()
    {
        playerAnimator = PlayerController.Instance.Animator;

        // Children named "Player Position" and "Minigame UI" are the fallbacks when nothing is
        // assigned in the inspector.
        if (playerPosition == null)
        {
            playerPosition = transform.Find("Player Position");
        }

        if (minigameUI == null)
        {
            minigameUI = transform.Find("Minigame UI").gameObject;
        }

        instructionsButtonPrompt = minigameUI.GetComponentInChildren<ButtonPrompt>();

        minigameCamera = this.GetComponentInChildren<CinemachineVirtualCamera>();

        // ReferenceEquals skips Unity's overloaded null check, so the child search runs only when
        // nothing was assigned. An assigned but destroyed object is caught by the == check below,
        // which returns before the button is read.
        if (ReferenceEquals(MinigameInteractable, null))
        {
            MinigameInteractable = GetComponentInChildren<Interactable>(false);

        }

        if (MinigameInteractable == null)
            return;
        
        interactableButton = MinigameInteractable.InteractionButton;
        // Requires the interactable to have OtherIndicators whenever it exists.
        indicators = MinigameInteractable.OtherIndicators.gameObject;
    }

    protected virtual void OnEnable()
    {
        ForgeLevel = PlayerVillageManager.GetForgeLevel();
    }
    public virtual void OnInteract()
    {
        
    }
    
    #region Basic Data Getter

    public float GetEnergyExpenditure()
    {
        return 1.0f;
    }

    public void SetResult(int r)
    {
        result = r;
    }

    public bool InProgress
    {
        get { return inProgress; }
    }
    #endregion

    #region Minigame Setup
    public void SetPlayerPosition(Transform player, bool modifyY = false)
    {
        // The player takes the marker's x and rotation, keeps its own z, and keeps its y unless
        // modifyY is true.
        player.position = new Vector3(playerPosition.position.x, modifyY ? playerPosition.position.y : player.position.y, player.position.z);
        player.eulerAngles = playerPosition.eulerAngles;
    }

    public virtual void SetDifficulty(int d)
    {
        difficulty = d;
    }

    public virtual void SetMaxCraftable(int max)
    {
        
    }

    public virtual void PrepareForStart()
    {
        PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.BLOCKED);
        GameManager.Instance.InputHandler.SwitchCurrentActionMap("Minigame");
        cancelingMinigame = false;
        if (MinigameInteractable != null)
        {
            MinigameInteractable.gameObject.SetActive(false);

        }

        PlayerController.Instance.MinigameController.CurrentMinigame = this;

        minigameUI.SetActive(true);

        result = 0; // 0 - no result yet / 1 - success / -1 - failed

        if (interactableButton != null)
        {
            // Captured before hiding so EndMinigame can put back exactly the same visibility.
            previousInteractableStatus = interactableButton.activeInHierarchy;
            interactableButton.SetActive(false);
            indicators.SetActive(false);
        }

        if (minigameCamera != null)
        {
            CameraManager.Instance.LookAtCamera(minigameCamera);

        }

        // Visible leaves the HUD alone. Partial hides only part of the on-screen UI.
        if (hudVisibility != HUDManager.Visibility.Visible)
        {
            // The second argument is true only for Partial, so only part of the UI is hidden in
            // that case.
            UIManager.Instance.ToggleOnScreenUI(false, hudVisibility == HUDManager.Visibility.Partial);
        }
    }
    #endregion

    #region Manage Minigame

    public virtual void StartMinigame()
    {
        inProgress = true;

        if (timer != 0)
        {
            timerCoroutine = StartCoroutine(TimerCoroutine());
        }
        PlayLoopingSFX();
    }

    // The Player has interacted with the station, the minigame has not ended yet
    public virtual void PlayerAction()
    {
        if (instructionsButtonPrompt != null)
        {
            instructionsButtonPrompt.AnimateButton(true);
        }
    }
    
    // Cancel the PlayerAction, always called at the end of the action
    public virtual void CancelPlayerAction()
    {
        if (instructionsButtonPrompt != null)
        {
            instructionsButtonPrompt.AnimateButton(false);
        }
    }

    //The player has moved the stick direction, one of the possible direction
    public virtual void DirectionalInput(Vector2 direction)
    {
        // The base version only drops stick input inside a 0.25 dead zone on both axes; subclasses
        // do the scoring.
        if (Mathf.Abs(direction.x) < 0.25f && Mathf.Abs(direction.y) < 0.25f)
        {
            return;
        }
    }

    public virtual void EndMinigame()
    {
        if (GetType() != typeof(SmelterStationUI))
        {
            if (minigameArtwork != null)
            {
                // Adds a recap entry when artwork is set, unless the runtime type is
                // SmelterStationUI.
                DailyRecap.AddRecapEntry(RecapCategory.RecapType.Minigames, minigameArtwork, 1);

            }
        }

        playerAnimator.SetTrigger("EndMinigame");

        inProgress = false;
        minigameUI.SetActive(false);

        if (MinigameInteractable != null)
        {
            MinigameInteractable.gameObject.SetActive(true);
        }
        

        if (interactableButton != null)
        {
            interactableButton.SetActive(previousInteractableStatus);
            indicators.SetActive(true);
        }

        StopLoopingSFX();

        PlayerController.Instance.MinigameController.CurrentMinigame = null;
        GameManager.Instance.InputHandler.SwitchCurrentActionMap("Player");

        if (minigameCamera != null)
        {
            // Returns to CameraManager.Instance.LastCameraUsed, only when a minigame camera had
            // taken over.
            CameraManager.Instance.LookAtCamera(CameraManager.Instance.LastCameraUsed);
        }

        if (hudVisibility != HUDManager.Visibility.Visible)
        {
            // Restores the full on-screen UI whether it was partly or fully hidden.
            UIManager.Instance.ToggleOnScreenUI(true);
        }
    }

    #endregion

    #region Minigame Coroutine

    protected virtual IEnumerator TimerCoroutine()
    {
        // Counts down by frame time; for example, a timer of 10 ends the game about 10 s after
        // StartMinigame. EndMinigame clears inProgress, so the loop exits on its next check.
        float t = timer;

        while (inProgress)
        {
            t -= Time.deltaTime;

            if (t <= 0)
            {
                t = 0;
                EndMinigame();
            }

            yield return new WaitForEndOfFrame();
        }
    }
    #endregion

    #region Sounds
    protected virtual void PlayLoopingSFX()
    {
        // Skips when an instance is already playing or no loop event is set, so a repeated start
        // never layers a second loop.
        if (loopSFXPlaying.isValid() || loopSFX.IsNull)
        {
            return;
        }

        loopSFXPlaying = RuntimeManager.CreateInstance(loopSFX);
        RuntimeManager.AttachInstanceToGameObject(loopSFXPlaying, transform);
        loopSFXPlaying.start();
    }

    protected virtual void StopLoopingSFX()
    {
        if (!loopSFXPlaying.isValid())
        {
            return;
        }

        // Stops with fade-out, then releases the instance.
        loopSFXPlaying.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        loopSFXPlaying.release();
    }

    protected virtual void PlayOneShotSFX(int isSuccess = 1)
    {
        // Only 1 selects the correct-input sound; any other value plays the wrong-input sound.
        RuntimeManager.PlayOneShotAttached((isSuccess == 1) ? onCorrectInputSFX : onWrongInputSFX, this.gameObject);
    }

    #endregion

    public virtual IEnumerator AnimateSkip(CraftingStationUI station)
    {
        // The station is told the skip is done first; the interaction button is restored one frame
        // later, and the outline returns only if the player is still targeting this interactable.
        station.FinishSkip();
        yield return null;
        interactableButton.SetActive(previousInteractableStatus);

        if (MinigameInteractable != null && PlayerController.Instance.targetInteracts.Contains(MinigameInteractable))
        {
            MinigameInteractable.ActivateOutline();
        }
    }

    public void OnConfirm(ItemObject withItem = null)
    {
        
    }

    public virtual void OnCancel()
    {
        
    }

    public virtual bool IsInteractable()
    {
        return true;
    }
}
