/*
 * Moves an object's Rigidbody2D by computing a displacement each fixed step from horizontal input,
 * gravity or a one-shot impulse, then trimming it with raycast passes before a single
 * MovePosition. ApplyPhysics runs the passes in a fixed order: slopes first, then ground, walls,
 * optional screen clamping, edge blocking and dragging, each working on the value the previous
 * pass left. The shared collisions struct is read for the previous step's ground state before
 * being reset, so later passes see only flags set earlier in the same step. Subclasses feed
 * horizontal input through inputVelocity or SetInputVelocity, while AddForceImpulse replaces it
 * for one step and suspends input control until the object lands again.
 */
using System;
using UnityEngine;
using FMODUnity;

/// <summary>
/// Component managing physics for the player and non-player entities
/// </summary>
public class PhysicsObject : RaycastController
{
    /// <summary>
    /// Read-only views onto the protected state below; IsPassenger, when set, makes FixedUpdate
    /// skip this object's own physics step.
    /// </summary>
    public Vector2 InputVelocity { get { return inputVelocity; } }
    public float AllowedDropHeight { get { return allowedDropHeight; } }
    public LayerMask MainCollisionMask { get { return mainCollisionMask; } }
    public DraggableObject Dragging { get { return objectDragged; } }
    public bool IsPassenger { get; set; }
    public int DefaultSortingOrder { get; set; }
    public PressureButton ButtonPressed { get; set; }
    public string LastGround { get { return lastGroundType; } }
    public SpriteRenderer SpriteRenderer { get { return spriteRenderer; } }
    public bool NotImpactedByGravity { get { return disableVerticalGravity; } }

    protected SpriteRenderer spriteRenderer;
    /// <summary>
    /// Horizontal moves at or below this size skip the slope pass in ApplyPhysics.
    /// </summary>
    protected const float minMoveDistance = 0.001f;

    /// <summary>
    /// gravityModifier scales Physics2D.gravity; maxSlopeAngle is the steepest surface, in degrees
    /// from up, treated as walkable rather than as a wall; allowedDropHeight is how far down
    /// BlockEdgeFall looks for ground before stopping horizontal motion.
    /// </summary>
    [SerializeField] protected float gravityModifier = 1f, maxSlopeAngle = 65f, allowedDropHeight = 1.5f;
    [Header("Physics Object")]
    [SerializeField] protected string lastGroundType;
    /// <summary>
    /// mainCollisionMask is used for ground, slope and edge rays; wallCollisionMask only for the
    /// horizontal wall rays.
    /// </summary>
    [SerializeField] protected LayerMask mainCollisionMask, wallCollisionMask;

    /// <summary>
    /// inputVelocity.x drives horizontal motion each step unless an impulse is in progress;
    /// velocity persists between steps and accumulates gravity.
    /// </summary>
    public Vector2 inputVelocity;
    public Vector2 velocity;
    /// <summary>
    /// When true, hits on the upper wall rays are ignored and only the bottom ray can stop
    /// horizontal movement.
    /// </summary>
    protected bool disableTopWallCollision;
    /// <summary>
    /// While true, no gravity is applied and the object is treated as grounded after the collision
    /// passes.
    /// </summary>
    [SerializeField] protected bool disableVerticalGravity;
    protected float YVelocity { get { return velocity.y; } }

    [Space, SerializeField] protected EventReference OnHitFloorSFX;

    protected bool isInForwardPush;
    protected float xDisplacementPush;
    /// <summary>
    /// Set on an airborne step with gravity active and cleared on the first grounded step, so
    /// landing effects run once per fall.
    /// </summary>
    protected bool isDropping;
    /// <summary>
    /// Only computed when shouldClampOnScreen is set; true when ClampOnScreen had to shorten this
    /// step's move.
    /// </summary>
    protected bool wouldBeOutOfBonds;
    /// <summary>
    /// The displacement applied this step after every collision pass.
    /// </summary>
    protected Vector2 lastDisplacement;

    /// <summary>
    /// hasImpulse marks an impulse waiting for the next step; inImpulseMovement keeps input from
    /// overriding horizontal velocity until the object is grounded again.
    /// </summary>
    protected bool hasImpulse, inImpulseMovement;

    protected bool shouldClampOnScreen;
    /// <summary>
    /// When false, BlockEdgeFall stops horizontal moves that would walk off a drop deeper than
    /// allowedDropHeight.
    /// </summary>
    [SerializeField] protected bool allowEdgeFalling;
    /// <summary>
    /// If set, the first landing after a fall turns edge falling off and lowers allowedDropHeight
    /// to 0.5.
    /// </summary>
    [SerializeField] private bool blockEdgeFallingAfterFall;

    /// <summary>
    /// Object currently being dragged; it moves with this object while grounded and is released as
    /// soon as this object leaves the ground.
    /// </summary>
    protected DraggableObject objectDragged;

    /// <summary>
    /// Falls back to a child SpriteRenderer when none is on this object; one of the two must exist,
    /// since its sorting order is read right away.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        spriteRenderer = GetComponent<SpriteRenderer>();

        if (spriteRenderer == null)
            spriteRenderer = GetComponentInChildren<SpriteRenderer>();

        DefaultSortingOrder = spriteRenderer.sortingOrder;
    }

    protected virtual void FixedUpdate()
    {
        if (!IsPassenger)
            ApplyPhysics();
    }

    /// <summary>
    /// Runs one physics step. Raycast origins are refreshed from the collider first because every
    /// pass below casts from them. Each pass works on the displacement already reduced by the ones
    /// before it, so reordering them changes results.
    /// </summary>
    protected void ApplyPhysics()
    {
        UpdateRaycastOrigins();

        // A pending impulse replaces velocity wholesale for this step and clears inputVelocity, so
        // horizontal input must be set again after an impulse.
        if (hasImpulse)
        {
            velocity = inputVelocity;
            inputVelocity = Vector2.zero;
            hasImpulse = false;
            inImpulseMovement = true;
        }
        else
        {
            // collisions.below still holds the previous step's result here because Reset is called
            // later. On ground, vertical velocity is reset so it does not build up while standing,
            // and the gravity line below adds a second step's worth: with gravity.y -9.81,
            // fixedDeltaTime 0.02 and modifier 1 it becomes -0.1962, then -0.3924, a small
            // downward push that keeps the ground rays hitting.
            if (collisions.below && !disableVerticalGravity)
            {
                velocity.y = gravityModifier * Physics2D.gravity.y * Time.fixedDeltaTime;
                inImpulseMovement = false;
            }

            // Adds the full gravity vector, so any x component of Physics2D.gravity reaches
            // horizontal velocity too, though x is overwritten just below unless an impulse is
            // running.
            if(!disableVerticalGravity)
                velocity += gravityModifier * Physics2D.gravity * Time.fixedDeltaTime;

            // During impulse movement horizontal velocity keeps carrying the impulse; input takes
            // over again once the object lands and the flag is cleared above.
            if (!inImpulseMovement)
                velocity.x = inputVelocity.x;
        }
        
        // Velocity is per second; the displacement is the distance for this one fixed step.
        lastDisplacement = velocity * Time.fixedDeltaTime;
        // Flags are cleared after the grounded check above and before the passes that set them
        // again; Reset also carries the slope angle into slopeAngleOld for the slope pass.
        collisions.Reset();

        // Tiny horizontal moves skip slope handling, leaving onSlope as Reset left it.
        if (Mathf.Abs(lastDisplacement.x) > minMoveDistance)
        {
            SlopesCollision(ref lastDisplacement);
        }

        // With any vertical move, ground collision both trims the fall and records the ground tag.
        if (lastDisplacement.y != 0)
        {
            GroundCollision(ref lastDisplacement);
        }
        // try to find the last ground type if not already found
        else if (string.IsNullOrEmpty(lastGroundType))
        {
            // Only reached when lastDisplacement.y is 0, so the direction is always down; a 1-unit
            // probe fills lastGroundType once while no tag has been recorded.
            float directionY = (lastDisplacement.y == 0) ? -1 : Mathf.Sign(lastDisplacement.y);
            float rayLength = 1;

            for (int j = 0; j < verticalRayCount; j++)
            {
                // Rays start at the bottom corner on the facing side, bottomRight when the object
                // is turned past 90 degrees around y, and step across the width by
                // verticalRaySpacing; the first hit's tag is kept.
                RaycastHit2D hit = Physics2D.Raycast((transform.eulerAngles.y > 90 ? raycastOrigins.bottomRight : raycastOrigins.bottomLeft) 
                    + ((transform.eulerAngles.y > 90 ? Vector2.left : Vector2.right) * (verticalRaySpacing * j + lastDisplacement.x)), Vector2.up * directionY, rayLength, mainCollisionMask);

                if (hit)
                {
                    lastGroundType = hit.collider.tag;
                    break;
                }
            }
        }

        // Wall collision works on the x already adjusted for slopes.
        if (lastDisplacement.x != 0)
        {
            WallCollision(ref lastDisplacement);
        }

        // Screen clamping runs only when shouldClampOnScreen is set, after walls have shortened
        // the move.
        wouldBeOutOfBonds = shouldClampOnScreen && ClampOnScreen(ref lastDisplacement);

        // Edge blocking is skipped when there is no horizontal move or edge falling is allowed.
        if(!allowEdgeFalling && lastDisplacement.x != 0)
            BlockEdgeFall(ref lastDisplacement);

        // Without gravity the object counts as grounded every step and any downward move is
        // cancelled, so the dragging and landing logic below behave as on ground.
        if (disableVerticalGravity && !collisions.below)
        {
            collisions.below = true;
            if (lastDisplacement.y < 0)
                lastDisplacement.y = 0;
        }
        
        if (objectDragged != null)
        {
            float moveSign = Mathf.Sign(lastDisplacement.x);
            // Horizontal movement stops when the dragged object reports a wall on the side it
            // would be pushed toward, or when its BlockOblivionFall check returns true for this
            // direction. A move of exactly 0 gives sign 1, so it is checked as rightward.
            if ((moveSign < 0 && (objectDragged.collisions.leftBottom || objectDragged.collisions.leftTop) ||
                moveSign > 0 && (objectDragged.collisions.rightBottom || objectDragged.collisions.rightTop)) || objectDragged.BlockOblivionFall(moveSign))
            {
                lastDisplacement.x = 0;
            }

            // The dragged object follows with the same, possibly zeroed, displacement only while
            // this object stands on ground; leaving the ground releases it.
            if (collisions.below)
                objectDragged.MoveObject(lastDisplacement);
            else
                objectDragged.OnRelease();
        }

        // All passes feed into this single MovePosition with the final displacement.
        rb2d.MovePosition(rb2d.position + lastDisplacement);
        
        // just landed
        if(isDropping && collisions.below)
        {
            // Landing effects run once: isDropping is cleared here and set again only on an
            // airborne step with gravity.
            isDropping = false;

            // After the first fall, edge falling is disabled and the allowed drop lowered, so
            // later walking stops at edges deeper than 0.5.
            if(blockEdgeFallingAfterFall)
            {
                allowEdgeFalling = false;
                allowedDropHeight = 0.5f;
            }

            // The hit-floor sound plays only if one is assigned and the object is near the visible
            // screen.
            if(!OnHitFloorSFX.IsNull && ObjectIsOnScreen())
                RuntimeManager.PlayOneShotAttached(OnHitFloorSFX, gameObject);

            // in case the object was being held in the void
            if(GetType() == typeof(DraggableObject))
                CaveHole.GetAppropriateHole(transform.position);
        }
        else if (!collisions.below && !disableVerticalGravity)
            isDropping = true;
    }

    /// <summary>
    /// Converts the position to screen pixels and accepts points up to 350 pixels outside each
    /// screen edge; on a 1920-wide screen, x strictly between -350 and 2270 counts as on screen.
    /// </summary>
    private bool ObjectIsOnScreen()
    {
        Vector3 screenPos = Camera.main.WorldToScreenPoint(transform.position);

        int border = 350;
        return screenPos.x > -border && screenPos.x < Screen.width + border && screenPos.y > -border && screenPos.y < Screen.height + border;
    }

    /// <summary>
    /// Bends a horizontal move onto a slope. A ray along the move from bottomMiddle finds a slope
    /// ahead to climb; if none, a ray straight down from the point the move would reach finds a
    /// slope to descend. A surface ahead steeper than maxSlopeAngle changes nothing here and is
    /// left to WallCollision.
    /// </summary>
    private void SlopesCollision(ref Vector2 displacement)
    {
        float directionX = Mathf.Sign(displacement.x);
        float distance = Mathf.Abs(displacement.x);
        // Rays reach twice the move plus the skin width, so a slope is seen a little before the
        // object reaches it.
        float safeDistance = distance * 2 + skinWidth;

        Vector2 bottomMiddle = raycastOrigins.bottomMiddle;

        RaycastHit2D detectedSlopeInX = Physics2D.Raycast(bottomMiddle, Vector2.right * directionX, safeDistance, mainCollisionMask);

        Vector2 bottomMiddlePlusDisplacement = new Vector2(bottomMiddle.x + displacement.x, bottomMiddle.y);
        RaycastHit2D detectedSlopeInY = Physics2D.Raycast(bottomMiddlePlusDisplacement, Vector2.down, safeDistance, mainCollisionMask);

        if (GameManager.Instance.DebugMode)
        {
            Debug.DrawRay(bottomMiddlePlusDisplacement, Vector2.down * safeDistance, Color.cyan);
            Debug.DrawRay(bottomMiddle, Vector2.right * safeDistance * directionX, Color.cyan);
        }

        float displacementOffset, slopeAngle;
        if (detectedSlopeInX)
        {
            slopeAngle = Vector2.Angle(detectedSlopeInX.normal, Vector2.up);

            if (slopeAngle <= maxSlopeAngle)
            {
                displacementOffset = 0;

                // When the angle differs from last step's, the object is reaching a new slope: the
                // gap up to it is removed from x, only the rest is projected onto the slope, then
                // the gap is added back flat. Example: x 0.1 right, hit at 0.065, skin 0.015 gives
                // offset 0.05; the remaining 0.05 at 30 degrees becomes x 0.0433, y 0.025, and x
                // ends at 0.0933.
                if (Math.Abs(slopeAngle - collisions.slopeAngleOld) > 0.01f)
                {
                    displacementOffset = detectedSlopeInX.distance - skinWidth;
                    displacement.x -= displacementOffset * directionX;
                }

                CalculateVelocityOnSlope(ref displacement, slopeAngle, true);
                
                displacement.x += displacementOffset * directionX;
            }
        }
        else if (detectedSlopeInY)
        {
            // Descending: the angle is stored even when it is 0.
            collisions.slopeAngle = slopeAngle = Vector2.Angle(detectedSlopeInY.normal, Vector2.up);

            // On a non-flat slope, the move is projected and y is set to drop the object by its
            // gap to the ground.
            if (slopeAngle != 0)
                CalculateVelocityOnSlope(ref displacement, slopeAngle, false, distanceToGround: detectedSlopeInY.distance - skinWidth);
        }
        else
        {
            // No slope ahead or below ends slope movement for this step.
            collisions.onSlope = false;
        }
    }

    /// <summary>
    /// Trims vertical displacement against ground. On a slope a single ray is cast down from
    /// bottomMiddle shifted by the move; otherwise verticalRayCount rays are cast across the bottom
    /// from the facing-side corner, each shifted by the horizontal move. Rays are at least 0.1
    /// long: a fall of 0.0078 plus 0.015 skin gives 0.0228, raised to 0.1.
    /// </summary>
    private void GroundCollision(ref Vector2 displacement)
    {
        float directionY = Mathf.Sign(displacement.y);
        float rayLength = Mathf.Clamp(Mathf.Abs(displacement.y) + skinWidth, 0.1f, float.PositiveInfinity);

        float distanceFromGround = 0;
        RaycastHit2D hit = default;

        if (collisions.onSlope)
        {
            Vector2 insideSlopePoint = raycastOrigins.bottomMiddle; 
            insideSlopePoint.x += displacement.x;
            hit = Physics2D.Raycast(insideSlopePoint, Vector2.down, rayLength, mainCollisionMask);

            if (GameManager.Instance.DebugMode)
                Debug.DrawRay(insideSlopePoint, Vector2.down * rayLength, Color.magenta);

            if (hit)
            {
                collisions.below = true;

                distanceFromGround = hit.distance - skinWidth;
                // For a downward move, Max picks the less negative value, so the fall stops at the
                // gap to the ground: y -0.2 with a hit at 0.08 and skin 0.015 becomes -0.065.
                displacement.y = Mathf.Max(displacement.y, distanceFromGround * directionY);
            }
        }
        else
        {
            for (int i = 0; i < verticalRayCount; i++)
            {
                Vector2 rayOrigin = (transform.eulerAngles.y > 90 ? raycastOrigins.bottomRight : raycastOrigins.bottomLeft) + ((transform.eulerAngles.y > 90 ? Vector2.left : Vector2.right) * (verticalRaySpacing * i + displacement.x));
                hit = Physics2D.Raycast(rayOrigin, Vector2.up * directionY, rayLength, mainCollisionMask);

                if (GameManager.Instance.DebugMode && i == 0)
                    Debug.DrawRay(rayOrigin, Vector2.up * directionY * rayLength, Color.yellow);

                if (GameManager.Instance.DebugMode && i == 1)
                    Debug.DrawRay(rayOrigin, Vector2.up * directionY * rayLength, Color.red);

                // Any hit marks the object as grounded; later misses do not clear it.
                if (!collisions.below)
                    collisions.below = hit;

                if (hit)
                {
                    distanceFromGround = hit.distance - skinWidth;
                    displacement.y = Mathf.Max(displacement.y, distanceFromGround * directionY);
                }
            }
        }

        // hit holds only the last ray cast, so the tag is taken from that ray and left unchanged
        // if it missed.
        if (hit)
            lastGroundType = hit.collider.tag;
    }
    
    /// <summary>
    /// Stops horizontal movement at walls. Rays run upward from the bottom corner on the moving
    /// side in steps of horizontalRaySpacing, so the first is the bottom ray and the last the top
    /// one. Only surfaces steeper than maxSlopeAngle count as walls.
    /// </summary>
    private void WallCollision(ref Vector2 displacement)
    {
        float directionX = Mathf.Sign(displacement.x);
        float distance = Mathf.Abs(displacement.x) + skinWidth;
        for (int i = 0; i < horizontalRayCount; i++)
        {
            Vector2 rayOrigin = (directionX < 0) ? raycastOrigins.bottomLeft : raycastOrigins.bottomRight;
            rayOrigin += Vector2.up * (horizontalRaySpacing * i);

            RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.right * directionX, distance, wallCollisionMask);

            if (GameManager.Instance.DebugMode)
                Debug.DrawRay(rayOrigin, Vector2.right * directionX * distance);

            if (hit && Vector2.Angle(hit.normal, Vector2.up) > maxSlopeAngle)
            {
                collisions.detectedWall = true;

                // The bottom ray sets the bottom flags and always clips; higher rays clip only
                // when top wall collision is enabled. Clipping shortens distance to the hit, so
                // later rays only react to closer walls.
                if (i == 0)
                {
                    collisions.leftBottom = (directionX < 0);
                    collisions.rightBottom = (directionX > 0);

                    float displacementOffset = hit.distance - skinWidth;
                    displacement.x = directionX * displacementOffset;
                    distance = hit.distance;

                    // On a slope, y is recomputed from the shortened x so the object stays on the
                    // slope line.
                    if (collisions.onSlope)
                        displacement.y = Mathf.Tan(collisions.slopeAngle * Mathf.Deg2Rad) * Mathf.Abs(displacement.x);
                }
                else if (!disableTopWallCollision)
                {
                    collisions.leftTop = (directionX < 0);
                    collisions.rightTop = (directionX > 0);

                    float displacementOffset = hit.distance - skinWidth;
                    displacement.x = directionX * displacementOffset;
                    distance = hit.distance;

                    if (collisions.onSlope)
                        displacement.y = Mathf.Tan(collisions.slopeAngle * Mathf.Deg2Rad) * Mathf.Abs(displacement.x);
                }
            }
        }
    }
    
    /// <summary>
    /// Keeps the length of the horizontal move but redirects it along the slope: at 30 degrees with
    /// x 0.1, x becomes 0.0866 and the climbing y 0.05. When descending, y is instead the negative
    /// distance to the ground. Either way the object is marked grounded and on this slope.
    /// </summary>
    private void CalculateVelocityOnSlope(ref Vector2 displacement, float slopeAngle, bool climbing, float distanceToGround = 0)
    {
        float distance = Mathf.Abs(displacement.x);
        float yDisplacement = Mathf.Sin(slopeAngle * Mathf.Deg2Rad) * distance;
        float xDisplacement = Mathf.Cos(slopeAngle * Mathf.Deg2Rad) * distance * Mathf.Sign(displacement.x);

        displacement.x = xDisplacement;
        displacement.y = climbing ? yDisplacement : -distanceToGround;

        collisions.below = true;
        collisions.onSlope = true;
        collisions.slopeAngle = slopeAngle;
    }

    /// <summary>
    /// Hook for subclasses to set inputVelocity; the base does nothing.
    /// </summary>
    protected virtual void ComputeInputVelocity(float speed = -1) { }

    /// <summary>
    /// Sets only horizontal input; it is read each step unless an impulse is running, and is wiped
    /// when an impulse is applied.
    /// </summary>
    public void SetInputVelocity(float xDisplacement)
    {
        inputVelocity.x = xDisplacement;
    }

    /// <summary>
    /// Stores the force as a velocity applied in full on the next ApplyPhysics, replacing any
    /// pending input.
    /// </summary>
    public void AddForceImpulse(Vector2 forceVector)
    {
        inputVelocity = forceVector;
        hasImpulse = true;
    }

    /// <summary>
    /// Checks the bottom corners, pushed out by skin width and moved by the displacement, against
    /// camera bounds from CameraManager, index 0 as left and 1 as right. On overflow x is cut to
    /// the remaining room, never below 0, in the move's direction, and true is returned. Example:
    /// bottomLeft.x 1.2, left bound 1.0, move -0.3 gives 0.885, past the bound, so x becomes
    /// -0.185.
    /// </summary>
    private bool ClampOnScreen(ref Vector2 displacement)
    {
        float directionX = Mathf.Sign(displacement.x);

        // we make the clamping maximal values (left and right) apply to the bottom left and right corners
        float[] bounds = CameraManager.GetCameraBounds();
        float leftMax = raycastOrigins.bottomLeft.x - skinWidth + displacement.x, rightMax = raycastOrigins.bottomRight.x + skinWidth + displacement.x;

        if(leftMax < bounds[0])
        {
            float offsetDisplacement = raycastOrigins.bottomLeft.x - skinWidth - bounds[0];
            if (offsetDisplacement < 0)
                offsetDisplacement = 0;

            displacement.x = directionX * (offsetDisplacement);

            return true;
        }

        if (rightMax > bounds[1])
        {
            float offsetDisplacement = bounds[1] - (raycastOrigins.bottomRight.x + skinWidth);
            if (offsetDisplacement < 0)
                offsetDisplacement = 0;

            displacement.x = directionX * (offsetDisplacement);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Casts down from the bottom corner on the moving side for allowedDropHeight; no ground in
    /// reach cancels the horizontal move and sets detectedEdge.
    /// </summary>
    private void BlockEdgeFall(ref Vector2 displacement)
    {
        Vector2 minBottomRaycastOrigin = (Mathf.Sign(displacement.x) < 0) ? raycastOrigins.bottomLeft : raycastOrigins.bottomRight;

        RaycastHit2D hit = Physics2D.Raycast(minBottomRaycastOrigin, Vector2.down, allowedDropHeight, mainCollisionMask);

        if (GameManager.Instance.DebugMode)
            Debug.DrawRay(minBottomRaycastOrigin, Vector2.down * allowedDropHeight, Color.magenta);

        if (!hit)
        {
            displacement.x = 0;
            #region Debug
            collisions.detectedEdge = true;
            #endregion
        }
    }

    /// <summary>
    /// Turns gravity off; since the int is compared against 0.5, an argument of 1 or more also
    /// allows edge falling and 0 leaves it unchanged.
    /// </summary>
    public void DisableVerticalGravity(int withEdgeFalling = 0)
    {
        disableVerticalGravity = true;

        if (withEdgeFalling > 0.5f)
            allowEdgeFalling = true;
    }

    /// <summary>
    /// Turns gravity back on; an argument of 1 or more also disables edge falling again.
    /// </summary>
    public void ReactivateVerticalGravity(int withEdgeFalling = 0)
    {
        disableVerticalGravity = false;

        if (withEdgeFalling > 0.5f)
            allowEdgeFalling = false;
    }

    /// <summary>
    /// Always false here; virtual so subclasses can report their own movement.
    /// </summary>
    public virtual bool IsMoving()
    {
        return false;
    }
}
