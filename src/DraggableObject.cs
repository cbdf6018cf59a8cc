/*
 * Makes a physics object that an actor can push or pull. OnHold checks that the object is grounded
 * and places the actor on a side with ground, then links the two. While linked, MoveObject moves
 * the rigidbody and manages a looping FMOD movement sound. FixedUpdate swaps normal physics for
 * ground and wall ray checks, and releases the object when its leading edge loses ground. Static
 * events announce when dragging starts and ends. A delayed check after loading moves the object
 * back to its start unless it sits near the start or the configured final position.
 */
using FMOD.Studio;
using FMODUnity;
using PixelCrushers;
using UnityEngine;

[RequireComponent(typeof(PositionSaver), typeof(CallSaveMethodsOnEvent))]
public class DraggableObject : PhysicsObject, IDraggable, IUsable
{
    [Header("Draggable Object")]
    [Tooltip("How far from the center should the actor be when pushing this element?")]
    [SerializeField]
    private float xOffset;

    [Tooltip("Modifies the speed of the actor by this percentage")]
    [SerializeField]
    private float speedModifier = 0.4f;

    [SerializeField]
    private bool forceRotation;

    [SerializeField]
    private bool lookLeft;

    [SerializeField]
    private Vector3 finalPosition; //NOTE: Where the object should go to

    [SerializeField]
    private float distanceFromPos = 0;

    [Space]
    [SerializeField]
    private Collider2D groundCollider;

    /// <summary>
    /// The local position captured in Awake, before any later repositioning. CheckReloadPos uses it
    /// as the fallback.
    /// </summary>
    private Vector3 initialPosition;
   
    private int initialSortingOrder;

    [Header("SFX")]
    public EventReference OnMovementSFX;
    private EventInstance moveSfxInstance;
    public bool blockGravity;

    private Interactable interactable;

    public CharacterController2D DraggedBy { get; set; }

    public float SpeedModifier
    {
        get => speedModifier;
    }

    public delegate void ObjectMoved();

    public static event ObjectMoved OnFinishedMove;

    public static event ObjectMoved OnStartedMove;

    /// <summary>
    /// base.Awake runs first, then the starting local position is recorded.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        initialPosition = transform.localPosition;
    }

    private void OnEnable()
    {
        interactable = GetComponentInChildren<Interactable>(true);
    }

    private void Start()
    {
        // The reload check runs once, 0.25 s after Start.
        Invoke(nameof(CheckReloadPos), 0.25f);
    }

    /// <summary>
    /// With distanceFromPos 0, the check is off. For example, with range 0.5, start (0,0) and final
    /// (5,0): an object at (2,0) is near neither, so it returns to (0,0), while one at (4.8,0)
    /// stays.
    /// </summary>
    private void CheckReloadPos()
    {
        if (distanceFromPos <= 0 || Vector3.Distance(initialPosition, transform.localPosition) <= distanceFromPos) //NOTE: Check if in range of initial Pos
        {
            return;
        }

        if (Vector3.Distance(finalPosition, transform.localPosition) <= distanceFromPos) //NOTE: Check if in range of final object pos
        {
            return;
        }

        //NOTE: Use initial Saved Position.
        transform.localPosition = initialPosition;
    }

    /// <summary>
    /// An undragged object uses normal physics and is flagged as dropping when it has no ground and
    /// vertical gravity is on. A dragged object releases itself on losing ground, or otherwise
    /// refreshes its wall flags for the actor.
    /// </summary>
    protected override void FixedUpdate()
    {
        if (DraggedBy == null)
        {
            base.FixedUpdate();

            if (!collisions.below && !disableVerticalGravity)
            {
                isDropping = true;
            }
        }
        else
        {
            if (!CheckCollisionsBelow())
            {
                collisions.below = false;
                isDropping = true;
                StopLoopSFX();
                OnRelease();
            }
            else
            {
                CheckWallCollisions();
            }
        }

        if (interactable != null)
        {
            // The interaction prompt is hidden while vertical gravity is disabled.
            interactable.gameObject.SetActive(!disableVerticalGravity);
        }

        if (groundCollider != null)
        {
            // The extra ground collider is only active while something is directly below.
            groundCollider.enabled = collisions.below;
        }
    }

    /// <summary>
    /// Casts verticalRayCount short rays, 0.05 units downward. They start at the bottom corner on
    /// the side the object faces, since a y rotation over 90 means it is flipped, and are spaced
    /// inward. For example, with 3 rays, the origins sit at 0, 1 and 2 spacings from that corner. A
    /// single hit counts as grounded.
    /// </summary>
    private bool CheckCollisionsBelow()
    {
        int hitCounter = 0;
        UpdateRaycastOrigins();
        for (int i = 0; i < verticalRayCount; i++)
        {
            Vector2 rayOrigin = transform.eulerAngles.y > 90 ? raycastOrigins.bottomRight : raycastOrigins.bottomLeft;
            Vector2 direction = transform.eulerAngles.y > 90 ? Vector2.left : Vector2.right;
            rayOrigin += direction * (verticalRaySpacing * i);
            float dropAllowance = 0.05f;
            RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.down, dropAllowance, mainCollisionMask);
            if (GameManager.Instance.DebugMode)
            {
                Debug.DrawRay(rayOrigin, Vector2.down * dropAllowance, Color.yellow);
            }

            if (!hit)
            {
                continue;
            }

            hitCounter++;
        }

        return hitCounter > 0;
    }

    /// <summary>
    /// Returns true when no ground lies within allowedDropHeight below the chosen bottom corner. A
    /// negative direction means the left corner and any other value the right.
    /// </summary>
    public bool BlockOblivionFall(float direction)
    {
        //NOTE: Sends out a downwards raycast at a signable direction.
        Vector2 rayOrigin = direction < 0 ? raycastOrigins.bottomLeft : raycastOrigins.bottomRight;
        RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.down, allowedDropHeight, mainCollisionMask);
        if (GameManager.Instance.DebugMode)
        {
            Debug.DrawRay(rayOrigin, Vector2.down * allowedDropHeight, Color.magenta);
        }

        return !hit;
    }

    /// <summary>
    /// Rebuilds the collision flags for the push direction. Facing value 0 means left (−1) and
    /// anything else right (+1). Rays of skinWidth length rise from the bottom corner on that side.
    /// </summary>
    private void CheckWallCollisions()
    {
        UpdateRaycastOrigins();
        collisions.Reset();

        float directionX = (int)DraggedBy.Facing() == 0 ? -1 : 1; //NOTE: Direction of Push 
        float rayLength = skinWidth;
        for (int i = 0; i < horizontalRayCount; i++)
        {
            Vector2 rayOrigin = directionX < 0 ? raycastOrigins.bottomLeft : raycastOrigins.bottomRight;
            //NOTE: Calculate Y position in which I want the rays to be drawn.
            rayOrigin += Vector2.up * (horizontalRaySpacing * i);
            RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.right * directionX, rayLength, wallCollisionMask);

            if (GameManager.Instance.DebugMode)
            {
                Debug.DrawRay(rayOrigin, Vector2.right * directionX * rayLength);
            }

            if (!hit)
            {
                continue;
            }

            //NOTE: make sure it's not colliding with object dragging.
            if (DraggedBy == null || (DraggedBy.Rigidbody2D != hit.rigidbody && hit.rigidbody != Rigidbody2D))
            {
                // Only surfaces steeper than maxSlopeAngle count as walls. The lowest ray sets the
                // bottom flags, and higher rays set the top flags unless top wall collisions are
                // disabled.
                if (Vector2.Angle(hit.normal, Vector2.up) > maxSlopeAngle)
                {
                    if (i == 0)
                    {
                        collisions.leftBottom = directionX < 0;
                        collisions.rightBottom = directionX > 0;
                    }
                    else
                    {
                        if (disableTopWallCollision)
                        {
                            continue;
                        }

                        collisions.leftTop = directionX < 0;
                        collisions.rightTop = directionX > 0;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Dragging starts only on the ground and only if SetActorPosition found a valid spot. The
    /// sprite is drawn one sorting order behind the actor's, and the old order is kept for release.
    /// </summary>
    public virtual void OnHold(CharacterController2D actorDragging)
    {
        //NOTE: return if the object is not grounded
        if (!collisions.below || !SetActorPosition(actorDragging))
        {
            return;
        }

        initialSortingOrder = spriteRenderer.sortingOrder;
        spriteRenderer.sortingOrder = actorDragging.ObjectSprite.sortingOrder - 1;
        DraggedBy = actorDragging;
        DraggedBy.LinkDraggingObject(this);
        OnStartedMove?.Invoke();
    }

    /// <summary>
    /// Does nothing when not dragged. Otherwise it restores the sorting order, unlinks the actor,
    /// stops the movement sound and raises OnFinishedMove.
    /// </summary>
    public virtual void OnRelease()
    {
        if (DraggedBy == null)
        {
            return;
        }

        spriteRenderer.sortingOrder = initialSortingOrder;
        DraggedBy.LinkDraggingObject(null);
        StopLoopSFX();
        DraggedBy = null;
        OnFinishedMove?.Invoke();
    }

    /// <summary>
    /// Tries two spots xOffset to either side of the bottom ray origin. A spot is usable when a
    /// 0.25-unit downward ray from the box's bottom height hits the actor's ground mask. For
    /// example, with xOffset 1 and the origin at x 3, the spots are x 2 and x 4.
    /// </summary>
    private bool SetActorPosition(CharacterController2D actor)
    {
        var actorPos = actor.transform.position;
        bool actorIsToTheLeft = actorPos.x < BottomRaycastOrigin.x;

        Vector3 positionToTheLeft = new Vector3(BottomRaycastOrigin.x - xOffset, actorPos.y, actorPos.z);
        Vector3 positionToTheRight = new Vector3(BottomRaycastOrigin.x + xOffset, actorPos.y, actorPos.z);

        bool canPushFromLeft = Physics2D.Raycast(new Vector2(positionToTheLeft.x, BottomRaycastOrigin.y), Vector2.down, 0.25f, actor.MainCollisionMask);
        bool canPushFromRight = Physics2D.Raycast(new Vector2(positionToTheRight.x, BottomRaycastOrigin.y), Vector2.down, 0.25f, actor.MainCollisionMask);

        if (forceRotation)
        {
            // A forced rotation also forces the side: looking right needs the left spot and
            // looking left needs the right one. If that spot has no ground, dragging is refused.
            if (!lookLeft && canPushFromLeft)
            {
                actor.transform.position = positionToTheLeft;
            }
            else if (lookLeft && canPushFromRight)
            {
                actor.transform.position = positionToTheRight;
            }
            else
            {
                return false;
            }
        }
        else
        {
            if (actorIsToTheLeft)
            {
                // Without forced rotation, the actor's current side is preferred, and the other
                // side is used as a fallback even without a ground check.
                actor.transform.position = canPushFromLeft ? positionToTheLeft : positionToTheRight;
            }
            else
            {
                actor.transform.position = canPushFromRight ? positionToTheRight : positionToTheLeft;
            }
        }

        if (forceRotation)
        {
            actor.transform.eulerAngles = lookLeft ? new Vector3(0, 180, 0) : Vector3.zero;
        }
        else
        {
            // The actor is turned to face the object: zero rotation when standing at or left of
            // its pivot, otherwise 180 degrees around y.
            actor.transform.eulerAngles =
                actor.transform.position.x <= transform.position.x ? Vector3.zero : new Vector3(0, 180, 0);
        }

        return true;
    }

    /// <summary>
    /// Toggles dragging for the player: a free object is grabbed and a held one is released.
    /// </summary>
    public void OnInteract()
    {
        if (DraggedBy == null)
        {
            OnHold(PlayerController.Instance);
        }
        else
        {
            OnRelease();
        }
    }

    public void OnConfirm(ItemObject withItem = null)
    {
        //NOTE: empty as this method is from IUsable.
    }

    public void OnCancel()
    {
        OnRelease();
    }

    public override bool IsMoving()
    {
        return DraggedBy != null && DraggedBy.IsMoving();
    }

    public void MoveObject(Vector2 displacement)
    {
        rb2d.MovePosition(rb2d.position + displacement);
        PlayMovementLoopSFX(displacement);
    }

    /// <summary>
    /// Movement above 0.01 on either axis keeps the loop playing, and smaller movement stops it. A
    /// new instance is only created when none is valid, so repeated calls don't stack sounds.
    /// </summary>
    private void PlayMovementLoopSFX(Vector2 displacement)
    {
        if (Mathf.Abs(displacement.x) > 0.01f || Mathf.Abs(displacement.y) > 0.01f)
        {
            // When CaveHole.closestToLastSound is unset, CaveHole.GetAppropriateHole is called
            // with this object's position.
            if (CaveHole.closestToLastSound == null)
            {
                CaveHole.GetAppropriateHole(transform.position);
            }

            if (moveSfxInstance.isValid())
            {
                return;
            }

            StartLoopSFX();
        }
        else
        {
            StopLoopSFX();
        }
    }

    private void StartLoopSFX()
    {
        if (OnMovementSFX.IsNull)
        {
            return;
        }

        moveSfxInstance = RuntimeManager.CreateInstance(OnMovementSFX);
        RuntimeManager.AttachInstanceToGameObject(moveSfxInstance, transform, false);
        moveSfxInstance.start();
    }

    private void StopLoopSFX()
    {
        if (!moveSfxInstance.isValid())
        {
            return;
        }

        // The loop fades out, and the instance is then released.
        moveSfxInstance.stop(STOP_MODE.ALLOWFADEOUT);
        moveSfxInstance.release();
    }

    /// <summary>
    /// The player can interact only when the box is affected by gravity and their bottom edges are
    /// within 0.25 units vertically.
    /// </summary>
    public bool IsInteractable()
    {
        float actorY = PlayerController.Instance.BottomRaycastOrigin.y;
        float boxY = BottomRaycastOrigin.y;
        return (!NotImpactedByGravity && Mathf.Abs(actorY - boxY) < 0.25f);
    }
}
