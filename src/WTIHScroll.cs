/*
 * Scrolls the enclosing ScrollRect when this element is selected, so that the element fits inside
 * a window made of two boundary points on each enabled axis. Each axis method compares this
 * transform (the anchor edge) and oppositeEdge against the boundaries and returns a new content
 * position, which OnSelect then tweens to. Boundaries come from forcedBoundaries, read fresh on
 * every selection, or from the serialized arrays, or are injected through SetScrollToMe.
 * MoveWindow is a static helper whose single sequence is shared by every caller, and mouse-wheel
 * events are passed on to the ScrollRect.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

public class WTIHScroll : MonoBehaviour, ISelectHandler, IScrollHandler
{
    private enum ScrollType
    {
        VERTICAL, HORIZONTAL, BOTH
    }

    [SerializeField] private ScrollType scrollType;
    [Space]
    [SerializeField] private Transform[] forcedBoundaries;
    [SerializeField] private Vector3[] horizontalBoundaries;
    [SerializeField] private Vector3[] verticalBoundaries;
    [Space, Tooltip("Opposite edge from the anchor to accurately calculate the size")]
    [SerializeField] private Transform oppositeEdge;
    [SerializeField] public bool clipX = false;
    [SerializeField] public bool clipY = false;
    public ScrollRect scrollRect;

    public static Sequence scrollSequence;

    private void Awake()
    {
        if(scrollRect == null) //In the Adventurer Guild, we manually set the rect
        {
            scrollRect = GetComponentInParent<ScrollRect>();
        }
        // Clamped movement keeps the tweened content from overshooting and bouncing back past the
        // ScrollRect's edges.
        scrollRect.movementType = ScrollRect.MovementType.Clamped;
    }

    private void SetBoundaries(ref Vector3[] boundaries, Transform[] list)
    {
        boundaries = new Vector3[list.Length];
        for(int i = 0; i < boundaries.Length; i++)
        {
            boundaries[i] = list[i].position;
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        if(scrollRect == null) return;
        // With no opposite edge set, the element's own position is tested against both boundaries.
        if(oppositeEdge == null) { oppositeEdge = this.transform; }

        float currentX = scrollRect.content.position.x;
        float xVal = currentX; 
        float currentY, yVal;
        currentY = yVal = scrollRect.content.position.y;

        if(scrollType != ScrollType.VERTICAL)
        {
            xVal = HorizontalScrollToTransform();
        }
        
        if(scrollType != ScrollType.HORIZONTAL)
        {
            yVal = VerticalScrollToTransform();
        }

        // Moves of 1 unit or less are ignored, so tiny differences don't start a new tween on
        // every selection.
        if(Math.Abs(currentX - xVal) > 1f && scrollType != ScrollType.VERTICAL)
        {
            if(clipX)
            {
                // Clipping snaps the content's anchored X to 0 instead of using the computed world
                // position.
                scrollRect.content.DOAnchorPosX(0f, 0.25f);
            }
            else
            {
                scrollRect.content.DOMoveX(xVal, 0.25f);
            }
        }

        if(Math.Abs(currentY - yVal) > 1f && scrollType != ScrollType.HORIZONTAL)
        {
            if(clipY)
            {
                scrollRect.content.DOAnchorPosY(0f, 0.25f);
            }
            else
            {
                scrollRect.content.DOMoveY(yVal, 0.25f);
            }
        }
    }

    private float HorizontalScrollToTransform()
    {
        if(forcedBoundaries != null && forcedBoundaries.Length > 1) 
        {
            Vector3 p1 = forcedBoundaries[0].position;
            Vector3 p2 = forcedBoundaries[1].position;
            horizontalBoundaries = new Vector3[]{p1, p2};
        }

        if(horizontalBoundaries.Length < 2)
        {
            return scrollRect.content.position.x; //no need to do anything
        }

        if(transform.position.x < horizontalBoundaries[0].x)
        {
            // The element sits left of the left boundary, so the content shifts right by the gap.
            // For example, element x = 50 and boundary x = 100 move the content +50.
            return scrollRect.content.position.x + Mathf.Abs(transform.position.x - horizontalBoundaries[0].x);
        }
        else if(oppositeEdge.position.x > horizontalBoundaries[1].x)
        {
            // The far edge overshoots the right boundary, so the content shifts left by the
            // overshoot so that edge lands on the boundary.
            return scrollRect.content.position.x - Mathf.Abs(oppositeEdge.position.x - horizontalBoundaries[1].x);
        }

        return scrollRect.content.position.x; //no need to do anything
    }

    private float VerticalScrollToTransform()
    {
        if(forcedBoundaries != null && forcedBoundaries.Length > 1) 
        {
            Vector3 p1 = forcedBoundaries[0].position;
            Vector3 p2 = forcedBoundaries[1].position;
            verticalBoundaries = new Vector3[]{p1, p2};
        }

        if(verticalBoundaries.Length < 2)
        {
            return scrollRect.content.position.y; //no need to do anything
        }

        // Y grows upward: an element above the top boundary moves the content down by the gap, and
        // an opposite edge below the bottom boundary moves it up.
        if(transform.position.y > verticalBoundaries[0].y)
        {
            return scrollRect.content.position.y - Mathf.Abs(transform.position.y - verticalBoundaries[0].y);
        }
        else if(oppositeEdge.position.y < verticalBoundaries[1].y)
        {
            return scrollRect.content.position.y + Mathf.Abs(oppositeEdge.position.y - verticalBoundaries[1].y);
        }

        return scrollRect.content.position.y; //no need to do anything
    }

    /// <summary>
    /// Kills the previous shared sequence, so only the latest request from any caller moves
    /// content; the tween targets the world position over 0.25 seconds.
    /// </summary>
    public static void MoveWindow(ScrollRect rect, Vector3 pos, bool clipX, bool clipY)
    {
        if(scrollSequence != null)
        {
            scrollSequence.Kill();
        }
        scrollSequence = DOTween.Sequence();
        scrollSequence.Append(rect.content.DOMove(pos, 0.25f));
    }

    //This function frees us from the limitation of only being able to align with predetermined transforms
    public void SetScrollToMe(float panelScale, ScrollRect rect, Vector3[] vBounds, Vector3[] hBounds = null, Transform oppositeEdge = null)
    {
        // Lets callers supply arbitrary boundary points at runtime; the opposite edge is replaced
        // only when one is given, otherwise the current one is kept.
        scrollRect = rect;
        verticalBoundaries = vBounds;
        horizontalBoundaries = hBounds;
        if(oppositeEdge != null)
        {
            this.oppositeEdge = oppositeEdge;
        }
    }

    //Added to allow mouse scrolling through an element without it intercepting mouse events
    public void OnScroll(PointerEventData eventData)
    {
        // Without forwarding, the wheel event would stop at this element and the list would not
        // scroll under the cursor.
        scrollRect.OnScroll(eventData);
    }
}
