using Cinemachine;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Provides vertical and horizontal moving platforms between multiple stages
/// </summary>
public class MovingPlatform : RaycastController
{
    /// <summary>
    /// Falls back to the SpriteRenderer on this object in Awake when left unset in the Inspector.
    /// </summary>
    [SerializeField] protected SpriteRenderer spriteRenderer;
    public SpriteRenderer SpriteRenderer { get => spriteRenderer; }
    /// <summary>
    /// Stops in local space, compared against transform.localPosition; MoveToNextStage walks them
    /// in order and reverses at either end, so a three-stop lift visits 0,1,2,1,0.
    /// </summary>
    [SerializeField] protected Vector2[] positions;
    public Vector2[] Positions { get => positions; }

    /// <summary>
    /// Zero means idle; FixedUpdate only moves and checks for a stop while this is non-zero.
    /// </summary>
    [SerializeField] protected Vector2 directionVector = Vector2.zero;
    [SerializeField] private float platformSpeed = 5;
    /// <summary>
    /// The stage that the moving platform is currently moving towards
    /// </summary>
    protected int currentStage = -1;
    /// <summary>
    /// Either 1 or -1; added to currentStage to pick the next stop.
    /// </summary>
    private int direction = 1;

    [Header("Effects")]
    [SerializeField] protected CinemachineImpulseSource impulseSource;

    //SFX Variables
    [Space(5)]
    public FMODUnity.EventReference OnMoveSFX;
    private FMOD.Studio.EventInstance sfxInstance;

    //Passengers handling:
    private CharacterController2D.State previousState;
    /// <summary>
    /// Looked up lazily from the children the first time movement is activated or reset.
    /// </summary>
    private BoardingSpace boardingSpace;
    protected Coroutine impulseGenerationCoroutine;
    private Sequence boardingSpaceAnimation;
    private PlatformLever lastLeverUsed;
    /// <summary>
    /// Snapshot of the boarding space passengers taken when a trip starts, so riders who step on
    /// mid-trip are not carried.
    /// </summary>
    public List<PhysicsObject> BoardedPassengers;

    /// <summary>
    /// Falls back to components on this object when the Inspector references are empty.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        if (impulseSource == null)
        {
            impulseSource = GetComponent<CinemachineImpulseSource>();
        }
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }
    }

    /// <summary>
    /// Force stop so a disabled platform does not leave its looping sound or rumble coroutine
    /// running.
    /// </summary>
    private void OnDisable()
    {
        StopMovingSFX(true);
    }

    private void FixedUpdate()
    {
        // Skipping while timeScale is zero keeps the platform from drifting when the game is
        // paused.
        if (directionVector != Vector2.zero && Time.timeScale != 0)
        {
            MovePlatform();
            // Must run after the move so the stop test sees the new position.
            CheckStop();
        }
    }
    
    /// <summary>
    /// Sets up movement of the platform. It will first check whether a boardingspace needs initiatialization. Then
    /// it sets a reference of the lever that was last used to start movement, and handles whether the gameobject that has the lever on it
    /// should be deactivated during movement. It will then save the passengers that are on the boardingspace when movement of the platform started. And it will finally check whether movement
    /// of the platform should be started right away, or be delayed due to the animation of the boarding space.
    /// </summary>
    /// <param name="lever"> The last lever used to start movement of this platform </param>
    public void ActivateMovement(PlatformLever lever = null) // Called by the PlatformLever.cs
    {
        //Make sure reference to boardingSpace is obtained
        if (boardingSpace == null) boardingSpace = GetComponentInChildren<BoardingSpace>(); 

        //Make sure reference to lever is obtained, and start animation sequence should be awaited.
        if (lever != null)
        {
            // Remembered so that only this lever's interactable is re-enabled when the trip ends.
            lastLeverUsed = lever;
            if (lever.BlockDuringMovement) // This is specifically made for the elevator in Mrs. Miller's room, otherwise the deactivation of the lever should be done through the use of a Fungus "Set Active" block as otherwise the save system does not initialize the gameobject correctly
            {
                Interactable inter = lastLeverUsed.GetComponentInChildren<Interactable>();
                if (inter != null)
                {
                    inter.gameObject.SetActive(false);
                }
            }
        }

        // Assumes a BoardingSpace child exists; with none, this line throws.
        BoardedPassengers = new List<PhysicsObject>(boardingSpace.Passengers);

        // With riders and boarding animation enabled, the boarding space runs its animation first
        // and is expected to call MoveToNextStage afterwards.
        if (BoardedPassengers.Count > 0 && boardingSpace.AnimateBoarding) 
        {
            boardingSpace.Board(true, lastLeverUsed); // This will start the animation and await its completion before continuing to next stage.
        }
        else
        {
            MoveToNextStage(); // No animation sequence, so can start moving to the next stage right away.

        }
    }

    /// <summary>
    /// Moving platform moving to the next linked stage.
    /// </summary>
    public void MoveToNextStage() //Made Public so it can be called from a Fungus 'Call Method'
    {
        // If just turned on power, need to reset the platform to its current stage. It will not reset if in the middle of a stage as it will always continue to next stage first.
        if (currentStage == -1)
        {
            // -1 means no stage has been targeted yet, so the nearest stop within 0.5 is used, or
            // stage 0 if none is close.
            currentStage = GetCurrentStage();
        }

        // Check if platform stage will be set correctly
        if (currentStage == 0)
        {
            direction = 1; // After reaching the first stage, it needs to move forward again
        }
        else if (currentStage == positions.Length - 1)
        {
            direction = -1; // When it's at its last stage it needs to go back.
        }
        // With a single stop, index 0 sets direction to 1 and this steps past the end of
        // positions.
        currentStage += direction;

        //Update the direction vector to point to the next stage
        Vector3 currentPos = transform.localPosition;
        Vector3 nextStagePos = positions[currentStage];
        // Only a starting heading; CheckStop recomputes it every fixed step from the remaining
        // offset.
        directionVector = (nextStagePos - currentPos).normalized;

        //Start SFX
        bool startImpulses = BoardedPassengers.Contains(PlayerController.Instance);
        PlayMovingSFX(startImpulses);
        
        // If player is one of the passengers, stop player movement and consider them as a passenger
        if (startImpulses)
        {
            previousState = PlayerController.Instance.CharacterState;
            // The player state is saved first so CheckStop can restore it on arrival.
            PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.BLOCKED);
        }
    }

    /// <summary>
    /// Resets the platform's to its initial stage (can be used to trigger a specifc action while moving platform awaits the player)
    /// </summary>
    public void ResetToFirstStage()
    {
        if (boardingSpace == null) boardingSpace = GetComponentInChildren<BoardingSpace>(); 

        currentStage = 0;
        Vector3 currentPos = transform.localPosition;
        Vector3 nextStagePos = positions[currentStage];
        directionVector = (nextStagePos - currentPos).normalized;
        BoardedPassengers = new List<PhysicsObject>(boardingSpace.Passengers);
        if (BoardedPassengers.Contains(PlayerController.Instance))
        {
            if (impulseSource != null && impulseGenerationCoroutine == null)
            {
                // Rumble starts here without the looping sound, unlike a normal trip.
                impulseGenerationCoroutine = StartCoroutine(GenerateImpulses());
            }
            previousState = PlayerController.Instance.CharacterState;
            PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.BLOCKED);
        }
    }

    /// <summary>
    /// Function that is called during every fixed frame update to update the moving platform's position by moving it with its rigidbody and updating that of all passengers as well.
    /// Dependent on previously decided direction vector.
    /// </summary>
    private void MovePlatform()
    {
        //Calculate platform and passenger offsets and move rigidbodies
        Vector2 platformOffset = directionVector * platformSpeed * Time.fixedDeltaTime;

        // MovePosition lets the physics step carry the body rather than teleporting it, and
        // passengers get the same offset so they stay aligned. At speed 5 and a 0.02 s fixed step
        // each step moves 0.1 units.
        rb2d.MovePosition(rb2d.position + platformOffset);

        foreach (PhysicsObject passenger in BoardedPassengers)
        {
            if (!passenger.IsPassenger)
            {
                // Marks the rider as carried for the rest of the trip; CheckStop clears it on
                // arrival.
                passenger.IsPassenger = true;
            }
            passenger.Rigidbody2D.MovePosition(passenger.Rigidbody2D.position + platformOffset); 
        }
    }

    /// <summary>
    /// Checks whether the desired platform stage has been reached.
    /// </summary>
    protected virtual void CheckStop()
    {
        // Each axis closer than 0.05 counts as arrived, so the platform stops once both axes are
        // inside that band.
        Vector3 desiredStage = positions[currentStage];
        Vector3 currentPos = transform.localPosition;
        Vector3 offset = desiredStage - currentPos;
        if (Mathf.Abs(offset.x) < 0.05f)
        {
            // Zeroing one axis lets the platform finish along the other axis only.
            offset.x = 0;
        }
        if (Mathf.Abs(offset.y) < 0.05f)
        {
            offset.y = 0;
        }

        directionVector = offset.normalized;

        // Equals zero only when both axes are inside the 0.05 band.
        if (directionVector == Vector2.zero) //End of current stage reached
        {
            //Stop exactly at desired position to avoid small incorrectness of the value.
            rb2d.transform.localPosition = positions[currentStage];

            //Stop impulses and SFX
            StopMovingSFX(false);

            // If player was one of the passengers, restore its previous movement state (as it was blocked during the trip)
            foreach (PhysicsObject passenger in BoardedPassengers)
            {
                // Restores the state saved when the trip started, since the player was blocked
                // during it.
                if (passenger == PlayerController.Instance)
                {
                    PlayerController.Instance.SwitchCharacterControllerState(previousState);
                }
                passenger.IsPassenger = false;
            }

            // There are passengers that should board or deboard, so start boarding sequence.
            if (BoardedPassengers.Count > 0 && boardingSpace.AnimateBoarding)
            {
                // Runs the boarding animation for the arrival, using the same lever as on
                // departure.
                boardingSpace.Board(false, lastLeverUsed);
            }
            else if (lastLeverUsed != null) // No passengers, so we do not need a boarding/deboarding sequence and can allow the player to interact with any of the levers again, but only lever that has initiated this movement can reset it
            {
                // The true argument finds the interactable even though it was deactivated during
                // movement.
                lastLeverUsed.GetComponentInChildren<Interactable>(true).gameObject.SetActive(true);
            }
        }
    }

    //Generate impulses
    protected IEnumerator GenerateImpulses()
    {
        // Runs until StopMovingSFX stops the coroutine, giving a rumble every 0.2 seconds.
        while (true)
        {
            ImpulseOverride.GenerateImpulse(impulseSource, 1);
            yield return new WaitForSeconds(0.2f);
        }
    }

    // Returns the index of the current stage depending on the position of the Moving platform
    private int GetCurrentStage()
    {
        for (int i = 0; i < positions.Length; i++)
        {
            // First stop within 0.5 wins, so overlapping stops resolve to the lower index.
            if (Vector2.Distance(rb2d.transform.localPosition, positions[i]) < 0.5f)
            {
                return i;
            }
        }
        return 0; // Base value if no stage is within 0.5f of platform
    }

    #region SFX Methods
    
    /// <summary>
    /// startImpulses is not read here; rumble starts whenever an impulse source is set and none is
    /// running.
    /// </summary>
    protected void PlayMovingSFX(bool startImpulses = true)
    {
        //Start impulses generation
        if (impulseSource != null && impulseGenerationCoroutine == null)
        {
            impulseGenerationCoroutine = StartCoroutine(GenerateImpulses());
        }

        // The fallback is stored back into the field, so later trips reuse it.
        if (OnMoveSFX.IsNull) // Set a default value if no sfx referenced but it was tried to be loaded
        {
            OnMoveSFX = FMODUnity.RuntimeManager.PathToEventReference("event:/Actions/Elevator Moving Loop"); // Elevator Moving is the standard moving platform sound - change if needed
        }

        //Create sfx instance
        sfxInstance = FMODUnity.RuntimeManager.CreateInstance(OnMoveSFX);
        // Attached so the sound follows the moving platform.
        FMODUnity.RuntimeManager.AttachInstanceToGameObject(sfxInstance, transform, false);
        sfxInstance.start();

        //We start with 1 (off) and switch it down when we have to play
        sfxInstance.setParameterByName("Elevator", 0);
    }

    protected void StopMovingSFX(bool forceStop = true)
    {
        //Stop impulses generation
        if (impulseGenerationCoroutine != null)
        {
            StopCoroutine(impulseGenerationCoroutine);
            impulseGenerationCoroutine = null;
        }

        // Also covers OnDisable being called before any trip has played a sound.
        if (!sfxInstance.isValid())
        {
            return; // No active sfx instance, so nothing to stop.
        }

        if (forceStop)
        {
            // Forced stop fades the event out directly instead of using the parameter.
            sfxInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
        else
        {
            //We stop the sfx by setting the corresponding parameter
            sfxInstance.setParameterByName("Elevator", 1);
        }
        // Release frees the instance once it stops; the parameter route lets the event play its
        // own ending first.
        sfxInstance.release();
    }

    #endregion
}
