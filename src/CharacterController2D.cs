/*
 * Abstract 2D character mover built on PhysicsObject: it turns a direction and a speed into
 * inputVelocity, sets Animator parameters, and shows facing by setting the y rotation to 0 or 180.
 * MoveTowards is the per-call entry for scripted walking and goes through ComputeInputVelocity,
 * which picks a speed from the movement flags. Slide starts or ends a jump-slide, decides whether
 * the character may go over an edge, and starts a coroutine that ends the slide on landing. The
 * State value gates movement, and string overloads let callers switch state and facing by name.
 */
using System.Collections;
using UnityEngine;

public abstract class CharacterController2D : PhysicsObject
{
  protected Animator anim;

  [HeaderAttribute("Character Controller")]
  [SerializeField]
  protected State state;
  public State CharacterState { get => state; }
  public State PreviousState { get; set; }

  public SpriteRenderer ObjectSprite { get => spriteRenderer; }
  public BuildingLocation LocatedIn { get; set; }
  public Animator Animator { get => anim; }
  public AnimatorOverrideController OverrideAnimator
  { get => anim.runtimeAnimatorController as AnimatorOverrideController; }

  #region General
  [HeaderAttribute("General")]
  protected float direction;
  [SerializeField]
  private float walkSpeed = 1;
  protected bool isRunning;
  protected bool isJumping;
  protected bool isExhausted;
  protected bool isBalancing;
  protected bool isCrouched;
  [SerializeField]
  private float runSpeed;
  [SerializeField]
  protected float slideSpeed;
  protected float slideDirection;

  #endregion

  #region Particularities
  protected float lastInputedDirection;
  protected bool goingUp;
  #endregion

  public bool IsRunning { get => isRunning; }
  public bool IsCrouched { get => isCrouched; }
  public bool IsJumping { get => isJumping; }
  public bool IsBalancing { get => isBalancing; set => isBalancing = value; }
  public float SlideDirection { get => slideDirection; }
  public bool GoingUp { get => goingUp; }

  protected ClimbingSpot currentlyClimbing;
  public ClimbingSpot CurrentlyClimbing { get => currentlyClimbing; }

  public bool CanRotate { get; set; } = true;

  public float WalkSpeed { get => walkSpeed; set => walkSpeed = value; }
  public float RunSpeed { get => runSpeed; }

  public bool BlockGravity { get; set; }

  public bool InCutsceneSequence { get; set; }

  #region Unity methds
  protected override void Awake()
  {
    base.Awake();
    anim = GetComponent<Animator>();
  }
  #endregion

  /// <returns> Returns a true if it has reached the destination and false if it still needs to travel </returns>
  public bool MoveTowards(GameObject target, float stopDistance, float speed = -1, bool conversationSequence = false)
  {
    // A blocked character is stopped unless a cutscene drives it, and false tells the caller it
    // has not arrived.
    if (CharacterState == State.BLOCKED && !InCutsceneSequence)
    {
      StopMovement();
      return false;
    }

    // Only horizontal distance counts; the sign gives the walking direction.
    float distance = target.transform.position.x - transform.position.x;

    // Outside cutscenes, velocity is recomputed only when NORMAL and grounded, so in the air the
    // previous inputVelocity is kept.
    if(InCutsceneSequence || (state == State.NORMAL && collisions.below))
    {
      direction = Mathf.Sign(distance);

      ComputeInputVelocity(speed);
    }

    // E.g. target x 5, own x 3.5, stopDistance 1: distance 1.5, so false.
    return Mathf.Abs(distance) <= stopDistance;
  }

  /// <summary>
  /// A negative speed means derive it from state, in this priority: balancing, dragging, exhausted,
  /// crouched, then run or walk; e.g. walkSpeed 2 while dragging gives 0.8.
  /// </summary>
  protected override void ComputeInputVelocity(float speed = -1)
  {
    if (speed < 0)
    {
      if (isBalancing)
      {
        // Balancing uses a fixed speed that does not scale with walkSpeed.
        speed = 0.375f;
      }
      else if (objectDragged != null)
      {
        speed = walkSpeed * 0.4f;
      }
      else if (isExhausted)
      {
        speed = walkSpeed * 0.75f;
      }
      else if (isCrouched)
      {
        speed = walkSpeed * 0.6f;
      }
      else
      {
        speed = isRunning ? runSpeed : walkSpeed;
      }
    }
    //Rotate the character in the direction it's moving
    Vector2 push = new Vector2(speed * direction, 0);

    anim.SetBool("IsMoving", push.x != 0);
    // Any speed above walkSpeed plays the run animation, including an explicit speed passed to
    // MoveTowards.
    anim.SetBool("IsRunning", speed > walkSpeed);

    DirectionFacing facing = Facing();

    //Check if the direction the character wants to go to is the opposite of 
    //where the character is already facing. If it is, flip the sprite
    bool canRotate = push.x > 0 && facing == DirectionFacing.LEFT
      || push.x < 0 && facing == DirectionFacing.RIGHT;

    if (canRotate && CanRotate)
    {
      Rotate();
    }

    if (objectDragged != null)
    {
      // While dragging, CanRotate is false, so moving away from the facing direction shows pulling
      // rather than turning.
      anim.SetBool("IsPushing", !canRotate);
    }

    inputVelocity = push;
  }

  public override bool IsMoving()
  {
    return inputVelocity.x != 0;
  }

  public void SetRun(bool run)
  {
    isRunning = run;
  }

  public enum DirectionFacing
  {
    LEFT,
    RIGHT
  };
  /// <summary>
  /// eulerAngles.y stays within 0 to 360, so 180 reads as LEFT and 0 as RIGHT.
  /// </summary>
  public DirectionFacing Facing()
  {
    //If the y rotation is 180, then the character is facing the opposite direction, meaning LEFT
    if (Mathf.Abs(transform.eulerAngles.y) > 90)
    {
      return DirectionFacing.LEFT;
    }
    return DirectionFacing.RIGHT;
  }

  public virtual void Rotate()
  {
    if (!CanRotate) return;
    // Toggles between the two facings.
    transform.eulerAngles = Mathf.Abs(transform.eulerAngles.y) > 90 ? Vector3.zero : new Vector3(0, 180, 0);
  }

  public void Rotate(DirectionFacing d)
  {
    if (!CanRotate) return;

    // Exact vector comparison: any rotation other than 0 or 180 counts as needing a turn, and
    // Rotate then toggles it.
    bool needsToRotate = d == DirectionFacing.RIGHT && transform.eulerAngles != Vector3.zero
      || d == DirectionFacing.LEFT && transform.eulerAngles != new Vector3(0, 180, 0);

    if (needsToRotate)
    {
      Rotate();
    }
  }

  /// <summary>
  /// d of 0 means slide the way the character already faces.
  /// </summary>
  protected void StartJump(float d = 0)
  {
    if (d != 0)
    {
      slideDirection = d;
    }
    else
    {
      slideDirection = Facing() == DirectionFacing.RIGHT ? 1 : -1;
    }

    Rotate(slideDirection > 0 ? DirectionFacing.RIGHT : DirectionFacing.LEFT);

    anim.SetTrigger("Jump");
  }

  public virtual void StopMovement()
  {
    if (InCutsceneSequence) return;

    anim.SetBool("IsMoving", false);
    anim.SetBool("IsRunning", false);
    inputVelocity = Vector2.zero;

    // When airborne or allowed to fall off an edge, horizontal momentum is kept (slide direction
    // if jumping, else last input) so stopping does not freeze the character mid-air.
    if (!collisions.below || allowEdgeFalling)
    {
      inputVelocity = isJumping ? new Vector2(slideDirection, 0) : new Vector2(lastInputedDirection, 0);
    }
  }

  public void SetDirection(int d)
  {
    direction = d;
  }

  public void SetSlideDirection(int d)
  {
    slideDirection = d;
  }

  /// <summary>
  /// A positive value starts the slide with vertical gravity off; any other value ends it and
  /// zeroes horizontal input.
  /// </summary>
  public void Slide(float sliding)
  {
    isJumping = sliding > 0;

    SetInputVelocity(isJumping ? slideSpeed * slideDirection : 0);

    disableVerticalGravity = isJumping;

    UpdateRaycastOrigins();

    bool isFacingLeft = Facing() == DirectionFacing.LEFT;

    Vector2 edgeOrigin = isFacingLeft ? raycastOrigins.bottomLeft : raycastOrigins.bottomRight;

    // Probe point 1.875 units ahead of and 0.125 units above the leading bottom corner.
    Vector2 edgeOffset = new Vector2(1.875f, 0.125f);

    edgeOrigin = isFacingLeft ? edgeOrigin - edgeOffset : edgeOrigin + edgeOffset;

    // outside finds ground within 0.5 below the probe point; walling finds a wall within 0.5 at
    // mid height.
    RaycastHit2D outside = Physics2D.Raycast(edgeOrigin, Vector2.down, 0.5f, mainCollisionMask);

    RaycastHit2D walling = Physics2D.Raycast(new Vector2(isFacingLeft ? raycastOrigins.bottomLeft.x : raycastOrigins.bottomRight.x, raycastOrigins.middle.y),
      isFacingLeft ? Vector2.left : Vector2.right, 0.5f, mainCollisionMask);

    bool allowEdge = outside && !walling;

    // Edge falling is allowed only while jumping, and only with ground ahead and no wall, or
    // during a cutscene.
    allowEdgeFalling = isJumping && (allowEdge || InCutsceneSequence);

    // Started on every call, including Slide(0) from the coroutine itself, where it ends at once
    // because gravity is back on and the character is grounded.
    StartCoroutine(BackgroundJumpFallCheck());
  }

  /// <summary>
  /// Waits for gravity to return; if the character is then airborne, it waits for landing and calls
  /// Slide(0) to clear the jump.
  /// </summary>
  private IEnumerator BackgroundJumpFallCheck()
  {
    yield return new WaitUntil(() => !disableVerticalGravity);

    if (!collisions.below)
    {
      yield return new WaitUntil(() => collisions.below);

      Slide(0);
    }
  }

  public virtual void FaceDirection(string d)
  {
    // Anything other than "left", ignoring case, faces right.
    Rotate(d.ToLower() == "left" ? DirectionFacing.LEFT : DirectionFacing.RIGHT);
  }

  public virtual void FaceDirection(DirectionFacing d)
  {
    Rotate(d);
  }

  /// <summary>
  /// Holds the running face-tracking loop so that at most one runs at a time.
  /// </summary>
  Coroutine facingCharacterCoroutine = null;
  public void FaceCharacter(string characterName)
  {
    // An empty name stops tracking and changes nothing else.
    if (characterName == "")
    {
      if (facingCharacterCoroutine != null)
      {
        StopCoroutine(facingCharacterCoroutine);
        facingCharacterCoroutine = null;
      }
      return;
    }

    GameObject character = GameObject.Find(characterName);

    if (facingCharacterCoroutine != null)
    {
      StopCoroutine(facingCharacterCoroutine);
    }

    facingCharacterCoroutine = StartCoroutine(FaceCharacter(character));
  }

  /// <summary>
  /// Turns toward the target every frame until stopped; equal x counts as right.
  /// </summary>
  private IEnumerator FaceCharacter(GameObject character)
  {
    while (true)
    {
      if (character.transform.position.x < transform.position.x)
      {
        Rotate(DirectionFacing.LEFT);
      }
      else if (character.transform.position.x >= transform.position.x)
      {
        Rotate(DirectionFacing.RIGHT);
      }

      yield return new WaitForEndOfFrame();
    }
  }

  /// <summary>
  /// Only these four names are accepted; any other name logs a message and leaves the state
  /// unchanged.
  /// </summary>
  public void SwitchCharacterControllerState(string s)
  {
    switch (s)
    {
      case "BLOCKED":
        state = State.BLOCKED;
        break;
      case "NORMAL":
        state = State.NORMAL;
        break;
      case "DODGING":
        state = State.DODGING;
        break;
      case "USING":
        state = State.USING;
        break;
      default:
        Debug.Log("Make sure that " + s + " is accounted for in character controller of " + gameObject.name);
        break;
    }
  }

  public enum State
  {
    NORMAL,
    DODGING,
    USING,
    CONVERSATION,
    DEAD,
    BLOCKED,
    FALLING,
    CLIMBING
  };
  public virtual void SwitchCharacterControllerState(State s)
  {
    state = s;
    if (s == State.CONVERSATION)
    {
      // Zeroing direction makes the next ComputeInputVelocity push nothing.
      direction = 0;
    }
  }

  /// <summary>
  /// Passing null releases the drag; in both cases the PlayerController singleton, not this
  /// character, is set to BLOCKED unless it is dead.
  /// </summary>
  public void LinkDraggingObject(DraggableObject draggableObject)
  {
    objectDragged = draggableObject;
    objectDragged = draggableObject;
    StopMovement();

    if (PlayerController.Instance.CharacterState != State.DEAD)
    {
      PlayerController.Instance.SwitchCharacterControllerState(State.BLOCKED);
    }

    CanRotate = objectDragged == null;
    GetComponent<Animator>().SetBool("IsDragging", !CanRotate);
  }

  public void LadderStep()
  {
    // Height of one rung in world units.
    float b = 0.375f;
    Ladder cc = currentlyClimbing as Ladder;

    // A negative step total turns stepping off for this ladder.
    if (cc.TotalStepsRequired < 0)
      return;

    //Icremento el paso
    cc.currentStep = goingUp ? cc.currentStep + 1 : cc.currentStep - 1;
    //Y transformo la posición
    bool StopLadder = goingUp && cc.currentStep > cc.TotalStepsRequired
              || !goingUp && cc.currentStep < 0;

    // E.g. BottomPos.y 2 at step 3 puts the character at y 3.125.
    transform.position = new Vector3(transform.position.x, cc.BottomPos.y + (b * cc.currentStep), transform.position.z);

    if (StopLadder)
    {
      Animator.Play("GET OFF LADDER");
      // Update(0) applies the state change in the same frame.
      Animator.Update(0);
    }
  }

}
