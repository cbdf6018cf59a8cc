/*
 * Caches the Rigidbody2D and Collider2D and derives ray origins and spacings from the collider
 * bounds, shrunk by a skin width on every side so rays start just inside the collider. Ray spacing
 * is computed once in Awake, while origins must be refreshed through UpdateRaycastOrigins before
 * each step's casts. CollisionInfo carries per-step contact flags plus the slope angle across
 * steps.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D), typeof(Collider2D))]
/// <summary>
/// Component holding everything needed for raycasting
/// </summary>
public class RaycastController : MonoBehaviour
{
    protected Rigidbody2D rb2d;
    protected Collider2D collider2d;

    /// <summary>
    /// Bounds are inset by this on each side; Expand(-0.03) shrinks the total size by 0.03.
    /// </summary>
    protected const float skinWidth = .015f;
    protected int horizontalRayCount = 2, verticalRayCount = 2;

    protected RaycastOrigins raycastOrigins;
    protected CollisionInfo collisions;
    protected float horizontalRaySpacing, verticalRaySpacing;

    public Rigidbody2D Rigidbody2D { get { return rb2d; } }
    public Collider2D Collider2D { get { return collider2d; } }
    /// <summary>
    /// CollisionInfo is a struct, so this returns a copy and changes to it do not reach the
    /// controller.
    /// </summary>
    public CollisionInfo Collisions { get { return collisions; } }
    public Vector2 BottomRaycastOrigin { get { return raycastOrigins.bottomMiddle; } }
    public Vector2 BottomLeftOrigin { get { return raycastOrigins.bottomLeft; } }
    public Vector2 BottomRightOrigin { get { return raycastOrigins.bottomRight; } }
    public Vector2 MiddleRaycastOrigin { get { return raycastOrigins.middle; } }

    protected virtual void Awake()
    {
        rb2d = GetComponent<Rigidbody2D>();
        collider2d = GetComponent<Collider2D>();

        CalculateRaySpacing();
    }

    protected void UpdateRaycastOrigins()
    {
        Bounds bounds = collider2d.bounds;
        bounds.Expand(skinWidth * -2);

        raycastOrigins.bottomLeft = new Vector2(bounds.min.x, bounds.min.y);
        // bottomMiddle and middle use the transform's x, not the bounds center; topMiddle uses the
        // bounds center.
        raycastOrigins.bottomMiddle = new Vector2(transform.position.x, bounds.min.y);
        raycastOrigins.bottomRight = new Vector2(bounds.max.x, bounds.min.y);

        float middleY = bounds.max.y - (bounds.max.y - bounds.min.y) / 2;
        raycastOrigins.middle = new Vector2(transform.position.x, middleY);

        raycastOrigins.topLeft = new Vector2(bounds.min.x, bounds.max.y);
        raycastOrigins.topMiddle = new Vector2(bounds.center.x, bounds.max.y);
        raycastOrigins.topRight = new Vector2(bounds.max.x, bounds.max.y);
    }
    
    /// <summary>
    /// Counts are kept at 2 or more, so the divisions never divide by zero and rays span edge to
    /// edge. Example: a collider 1 wide gives an inset width 0.97, and two vertical rays 0.97
    /// apart.
    /// </summary>
    private void CalculateRaySpacing()
    {
        Bounds bounds = collider2d.bounds;
        bounds.Expand(skinWidth * -2);

        horizontalRayCount = Mathf.Clamp(horizontalRayCount, 2, int.MaxValue);
        verticalRayCount = Mathf.Clamp(verticalRayCount, 2, int.MaxValue);

        horizontalRaySpacing = bounds.size.y / (horizontalRayCount - 1);
        verticalRaySpacing = bounds.size.x / (verticalRayCount - 1);
    }

    protected struct RaycastOrigins
    {
        public Vector2 bottomLeft, bottomMiddle, bottomRight, middle, topLeft, topMiddle, topRight;
    }

    public struct CollisionInfo
    {
        public bool below, above, leftBottom, leftTop, rightBottom, rightTop, onSlope, detectedEdge, detectedWall;
        public float slopeAngle, slopeAngleOld;

        /// <summary>
        /// Clears contact flags for a new step. onSlope is cleared only when both the previous and
        /// current slope angles are 0; the current angle then becomes slopeAngleOld, and is reset
        /// to 0 unless still on a slope.
        /// </summary>
        public void Reset()
        {
            below = above = false;
            leftBottom = leftTop = rightBottom = rightTop = false;
            detectedEdge = detectedWall = false;

            if (slopeAngleOld == 0 && slopeAngleOld == slopeAngle)
                onSlope = false;

            slopeAngleOld = slopeAngle;

            if (!onSlope)
                slopeAngle = 0;
        }
    };
}
