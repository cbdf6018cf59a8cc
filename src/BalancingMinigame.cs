/*
 * Runs a tightrope balancing minigame. Trigger callbacks swap the player's idle and walk clips for
 * balancing ones while the player stands on the rope. FixedUpdate starts the game once the player
 * is balancing between the two end points. Each physics step then tips the balance by random or
 * player pressure, slides an arrow according to the tilt, and walks the player toward the far end.
 * If the arrow stays outside the balanced window, a staged shake and rumble warning runs and then
 * a failure sequence. FailMinigame, EndMinigame and trigger exit all return the player to normal
 * control.
 */
using System.Collections;
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;



public class BalancingMinigame : Minigame
{
    /// <summary>
    /// Set by whichever instance was enabled last, and cleared only by that same instance when it
    /// is disabled.
    /// </summary>
    public static BalancingMinigame CurrentBalancingMinigame;

    [Header("Balancing Minigame")]
    [SerializeField] float playerCrossingSpeed;
    [SerializeField] Transform secondPosition;
    [SerializeField] Transform balance;
    [SerializeField] Transform balancedWindow;
    [Space]
    [SerializeField] Transform arrow;
    [SerializeField] Transform leftBoundary;
    [SerializeField] Transform rightBoundary;
    [Space]
    [SerializeField] float pressureAmount;
    [SerializeField] float playerPressureAmount;
    /// <summary>
    /// Needs at least two entries: a new pressure duration is drawn between index 0 and index 1
    /// each time the direction changes.
    /// </summary>
    [SerializeField] float[] pressureDurationRange;
    /// <summary>
    /// Maximum tilt of the balance in degrees, either way. The limits are compared through
    /// quaternion z components, so 30 degrees gives about ±0.259.
    /// </summary>
    [SerializeField] float angleLimit;
    [Space]
    [SerializeField] float arrowSpeed;
    [Space]
    [SerializeField] float timeBeforeNextFailLevel;
    [SerializeField] float level1Shake;
    [SerializeField] float level2Shake;
    [SerializeField] float level3Shake;
    [SerializeField] float level1Rumble;
    [SerializeField] float level2Rumble;
    [SerializeField] float level3Rumble;
    [Space]
    [SerializeField] TextMeshProUGUI leftInstructionText;
    [SerializeField] TextMeshProUGUI rightInstructionText;
    [Space]
    [SerializeField] AnimationClip balancingIdleAnimation;
    [SerializeField] AnimationClip balancingWalkAnimation;

    // pressure direction = 1 for right, -1 for left, 0 to not move at all
    private int pressureDirection;
    /// <summary>
    /// Direction before the last change, used to reverse the pressure when it changes mid-range.
    /// </summary>
    private int lastPressure;
    private int playerPressureDirection;
    private float timeSinceLastChange;
    private float pressureDuration;
    private AnimationClip idleBeforeBalancing;
    private AnimationClip walkBeforeBalancing;

    private bool canMove;
    private bool startedFromRight;
    private Vector3 startPos;
    private Vector3 endPos;

    /// <summary>
    /// Only the z components of these are used, as tilt limits for the balance.
    /// </summary>
    private Quaternion rotationMin, rotationMax;
    private Sequence playerMovement;
    private Sequence uiShake;
    /// <summary>
    /// Non-null while the warning coroutine runs. FixedUpdate uses it to avoid starting a second
    /// one.
    /// </summary>
    private Coroutine failWarning;
    /// <summary>
    /// Set once all warning stages have passed, after which returning the arrow to the window no
    /// longer cancels the failure.
    /// </summary>
    private bool failing;

    public override void OnInteract() { }
    public override void OnCancel() { }

    protected override void OnEnable()
    {
        base.OnEnable();
        CurrentBalancingMinigame = this;
    }

    private void OnDisable()
    {
        if (CurrentBalancingMinigame == this)
        {
            CurrentBalancingMinigame = null;
        }
    }

    public bool IsPlayerOnRope()
    {
        // True when the player's height is within 0.125 of the rope end and grounded, or when the
        // balancing idle clip is already active. The second case keeps the check true while the
        // player is mid-crossing.
        return Mathf.Abs(Mathf.Abs(PlayerController.Instance.transform.position.y) - Mathf.Abs(playerPosition.position.y)) < 0.125f && PlayerController.Instance.Collisions.below ||
               PlayerController.Instance.OverrideAnimator["Idle"] == balancingIdleAnimation;
    }

    private void OnTriggerEnter2D(Collider2D col)
    {
        if (col.gameObject != PlayerController.Instance.gameObject || !IsPlayerOnRope()) { return; }

        // The clips in use before entry are saved so OnTriggerExit2D can put them back.
        idleBeforeBalancing = PlayerController.Instance.OverrideAnimator["Idle"];
        walkBeforeBalancing = PlayerController.Instance.OverrideAnimator["Walk"];
        PlayerController.Instance.IsBalancing = true;
        PlayerController.Instance.OverrideAnimator["Idle"] = balancingIdleAnimation;
        PlayerController.Instance.OverrideAnimator["Walk"] = balancingWalkAnimation;
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        if (!IsPlayerOnRope() || PlayerController.Instance.IsBalancing) { return; }
        // Covers a player who entered the trigger before landing on the rope height, since entry
        // alone ignored them then.
        OnTriggerEnter2D(PlayerController.Instance.Collider2D);
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject != PlayerController.Instance.gameObject) { return; }

        // Clearing IsBalancing here also ends a running minigame, through the check in MovePlayer.
        PlayerController.Instance.IsBalancing = false;
        PlayerController.Instance.OverrideAnimator["Idle"] = idleBeforeBalancing;
        PlayerController.Instance.OverrideAnimator["Walk"] = walkBeforeBalancing;
    }

    public override void PrepareForStart()
    {
        base.PrepareForStart();
        PlayerController.Instance.DisableVerticalGravity(1);

        float leftDist = Mathf.Abs(Vector3.Distance(PlayerController.Instance.transform.position, playerPosition.position));
        float rightDist = Mathf.Abs(Vector3.Distance(PlayerController.Instance.transform.position, secondPosition.position));

        // The nearer end becomes the start. With playerPosition x = 0 and secondPosition x = 10, a
        // player at x = 9 starts from the right, and endPos is x = -0.5.
        startedFromRight = (rightDist < leftDist);
        startPos = startedFromRight ? secondPosition.position : playerPosition.position;
        // The end point lies 0.5 beyond the far anchor, so the crossing counts as finished only
        // once the player has stepped past it.
        endPos = startedFromRight ? playerPosition.position - new Vector3(0.5f, 0f, 0f) : secondPosition.position + new Vector3(0.5f, 0f, 0f);

        pressureDirection = 1;
        timeSinceLastChange = 0f;
        pressureDuration = Random.Range(pressureDurationRange[0], pressureDurationRange[1]);
        playerPressureDirection = 0;

        rotationMin = Quaternion.Euler(new Vector3(0f, 0f, -angleLimit));
        rotationMax = Quaternion.Euler(new Vector3(0f, 0f, angleLimit));
        balance.rotation = Quaternion.identity;

        arrow.localPosition = new Vector3(0f, arrow.localPosition.y, arrow.localPosition.z);

        // Clears leftover warning state from an earlier run before the new one begins.
        if (failWarning != null) { StopCoroutine(failWarning); }
        ShakeUI(-1f);
        failWarning = null;
        failing = false;
        canMove = true;

        leftInstructionText.text = DialogueManager.GetLocalizedText("Balancing_Left_Instruction_Text");
        rightInstructionText.text = DialogueManager.GetLocalizedText("Balancing_Right_Instruction_Text");
    }

    bool InBoundsOfMinigame()
    {
        // Assumes playerPosition is the left anchor and secondPosition the right.
        var cond1 = PlayerController.Instance.transform.position.x >= playerPosition.position.x;
        var cond2 = PlayerController.Instance.transform.position.x <= secondPosition.position.x;

        return cond1 && cond2;
    }

    private void FixedUpdate()
    {
        // Auto-start happens only when the player is balancing, at rope height, between the
        // anchors and not already in this minigame.
        if (PlayerController.Instance.IsBalancing && !InProgress && IsPlayerOnRope() && PlayerController.Instance.MinigameController.CurrentMinigame != this && InBoundsOfMinigame())
        {
            PrepareForStart();
            StartMinigame();
        }

        if (InProgress)
        {
            ApplyPressure();
            MoveArrow();

            bool outside = ArrowOutOfBounds();
            if (outside && failWarning == null)
            {
                failWarning = StartCoroutine(DelayBeforeFail());
            }
            else if (!outside && failWarning != null && !failing)
            {
                ShakeUI(-1f);
                StopCoroutine(failWarning);
                failWarning = null;
                canMove = true;
            }
            MovePlayer(canMove);
        }
    }

    private bool ArrowOutOfBounds()
    {
        float pos = Mathf.Abs(arrow.transform.localPosition.x);
        // Out of bounds means beyond half the window width: a window 200 wide fails when |x| >
        // 100.
        float width = (balancedWindow.transform as RectTransform).sizeDelta.x / 2f;

        return (pos > width);
    }

    private void MoveArrow()
    {
        // The arrow drifts against the tilt, at a speed scaled by how far the tilt is toward the
        // limit. At half the positive limit, it moves left at arrowSpeed × 0.5. At zero tilt it
        // doesn't move, even though Sign(0) is 1.
        float ang = -1f * Mathf.Sign(balance.rotation.z);
        float increment = arrowSpeed * Mathf.Abs(balance.rotation.z / rotationMax.z) * ang;

        Vector3 newPos = new Vector3(
                Mathf.Clamp(arrow.transform.localPosition.x + increment * Time.fixedDeltaTime,
                leftBoundary.localPosition.x,
                rightBoundary.localPosition.x),
            arrow.transform.localPosition.y,
            arrow.transform.localPosition.z);

        arrow.transform.localPosition = newPos;
    }

    public override void DirectionalInput(Vector2 direction)
    {
        // Input below 0.25 is ignored. Pushing right gives -1, so the player pushes against the
        // side the balance is tipping toward.
        playerPressureDirection = (int)(Mathf.Abs(direction.x) > 0.25f ? -1f * Mathf.Sign(direction.x) : 0f);
    }

    private void ApplyPressure()
    {
        Quaternion rot = balance.rotation;

        // The direction is re-chosen when its random duration runs out or when the balance reaches
        // either limit.
        if (timeSinceLastChange >= pressureDuration || pressureDirection == 0 || rot.z <= rotationMin.z || rot.z >= rotationMax.z)
        {
            UpdatePressureDirection(ref rot, rotationMin, rotationMax);
        }

        // Any player input replaces the random pressure for this step rather than adding to it.
        float pressure = playerPressureDirection == 0 ? pressureAmount * pressureDirection : playerPressureAmount * playerPressureDirection;
        // The per-step angle is applied by adding its quaternion z component directly, then
        // clamped to the limits below.
        rot.z += Quaternion.Euler(new Vector3(0f, 0f, pressure * Time.fixedDeltaTime)).z;

        // clamp rotation
        if (rot.z <= rotationMin.z) { rot.z = rotationMin.z; }
        else if (rot.z >= rotationMax.z) { rot.z = rotationMax.z; }
        balance.rotation = rot;

        timeSinceLastChange += Time.fixedDeltaTime;
    }

    private void UpdatePressureDirection(ref Quaternion rotation, Quaternion min, Quaternion max)
    {
        lastPressure = pressureDirection;

        // At a limit the pressure always pushes back toward the centre. Otherwise it simply
        // reverses.
        if (rotation.z >= max.z)
        {
            pressureDirection = -1;
        }
        else if (rotation.z <= min.z)
        {
            pressureDirection = 1;
        }
        else
        {
            pressureDirection = lastPressure * -1;
        }

        timeSinceLastChange = 0f;
        pressureDuration = Random.Range(pressureDurationRange[0], pressureDurationRange[1]);
    }

    private void MovePlayer(bool canMove)
    {
        // The walking direction comes from which side the crossing started on.
        float direction = startPos.x > endPos.x ? -1 : 1;
        float velocity = canMove ? playerCrossingSpeed * direction : 0f;
        PlayerController.Instance.SetInputVelocity(velocity);
        playerAnimator.SetBool("IsMoving", canMove);

        // correct facing direction for player if its changed
        var facing = PlayerController.Instance.Facing();
        // Turns the player around if they face away from the crossing direction, for example after
        // pushing the other way.
        if ((direction < 0f && facing != CharacterController2D.DirectionFacing.LEFT) ||
        (direction > 0f && facing != CharacterController2D.DirectionFacing.RIGHT))
        {
            PlayerController.Instance.Rotate();
        }

        // end minigame if its successful or player falls off
        bool doneCrossing = (direction > 0f) ?
        PlayerController.Instance.transform.position.x > endPos.x :
        PlayerController.Instance.transform.position.x < endPos.x;

        Debug.DrawRay(PlayerController.Instance.BottomRaycastOrigin, Vector2.down * 1f, Color.red);
        // The game ends on reaching endPos, or when trigger exit has cleared IsBalancing because
        // the player left the rope.
        if (doneCrossing || !PlayerController.Instance.IsBalancing)
        {
            EndMinigame();
        }
    }

    public override void EndMinigame()
    {
        canMove = false;
        // Stopping the warning coroutine here keeps a pending stage from firing after the game has
        // ended.
        if (failWarning != null) { StopCoroutine(failWarning); }
        ShakeUI(-1f);
        StopLoopingSFX();
        failWarning = null;

        inProgress = false;
        minigameUI.SetActive(false);
        PlayerController.Instance.MinigameController.CurrentMinigame = null;
        PlayerController.Instance.ReactivateVerticalGravity(1);

        GameManager.Instance.InputHandler.SwitchCurrentActionMap("Player");
        PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);

        if (minigameCamera != null)
        {
            // The previous camera is restored only when this minigame set its own camera.
            CameraManager.Instance.LookAtCamera(CameraManager.Instance.LastCameraUsed);
        }

        if (hudVisibility == HUDManager.Visibility.Visible)
        {
            UIManager.Instance.ToggleOnScreenUI(true);
        }
    }

    private IEnumerator DelayBeforeFail()
    {
        ShakeUI(level1Shake, level1Rumble);
        yield return new WaitForSeconds(timeBeforeNextFailLevel);
        // The player stops walking after the first stage and stays stopped until the arrow returns
        // or the game ends.
        canMove = false;
        
        ShakeUI(level2Shake, level2Rumble);
        yield return new WaitForSeconds(timeBeforeNextFailLevel);
        
        ShakeUI(level3Shake, level3Rumble);
        yield return new WaitForSeconds(timeBeforeNextFailLevel);
        
        failing = true;
        // failing is set first, so FixedUpdate can no longer cancel while the fail sequence runs.
        StartCoroutine(FailMinigame());
        ShakeUI(-1f);
    }

    private void ShakeUI(float shakeStrength, float rumbleLevel = 0f)
    {
        // Killing the previous sequence keeps only one looping shake active. Any strength of zero
        // or less just stops the rumble.
        uiShake?.Kill();

        if (shakeStrength <= 0f)
        {
            Rumbler.StopRumble();
            return;
        }

        // A 10-second shake of the balance, looped forever until the next ShakeUI call kills it.
        uiShake = DOTween.Sequence()
            .Append(balance.transform.DOShakePosition(10f, shakeStrength, 10, 90f))
            .SetLoops(-1);

        Rumbler.StartRumble(rumbleLevel, rumbleLevel);
    }

    private IEnumerator FailMinigame()
    {
        playerMovement?.Kill();
        PlayerController.Instance.ReactivateVerticalGravity(0);
        PlayerController.Instance.StopMovement();
        minigameUI.SetActive(false);

        float direction = startPos.x > endPos.x ? -1 : 1;
        // Respawn sits just behind the start anchor: 2.5 left of it when crossing right, 1.5 right
        // of it when crossing left.
        float respawnX = direction > 0f ? startPos.x - 2.5f : startPos.x + 1.5f;
        // With no ground within one unit below, the player is taken to have fallen, and is moved
        // back behind a fade to black.
        if (!Physics2D.Raycast(PlayerController.Instance.BottomRaycastOrigin, Vector2.down, 1f, PlayerController.Instance.MainCollisionMask))
        {
            yield return new WaitForSeconds(1f);
            CameraManager.Instance.FadeBlack(true, 0.5f, false);
            yield return new WaitForSeconds(0.75f);
            PlayerController.Instance.transform.position = new Vector3(respawnX, startPos.y, PlayerController.Instance.transform.position.z);
            yield return new WaitForSeconds(0.1f);
            CameraManager.Instance.FadeBlack(false, 0.5f, false);
        }
        yield return new WaitForSeconds(0.5f);
        // Called by hand to restore the animations and IsBalancing, because a teleport may not
        // trigger an exit.
        OnTriggerExit2D(PlayerController.Instance.Collider2D);
        EndMinigame();

        PlayerController.Instance.StopMovement();
    }
}
