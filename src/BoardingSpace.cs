/*
 * Tracks physics objects inside a 2D trigger and animates the passengers of the parent
 * MovingPlatform on or off it. Trigger enter and exit keep linkedObjects, exposed as Passengers,
 * filtered by the two player-loading flags. Board needs a MovingPlatform in a parent. It moves
 * each non-player passenger toward the loaded or unloaded anchor in one DOTween sequence, runs a
 * coroutine for the player, and schedules a sorting-order change. When loading, the platform's
 * MoveToNextStage follows the movement; when unloading, gravity and the lever's Interactable are
 * restored instead.
 */
using DG.Tweening;
using PixelCrushers;
using System.Collections;
using System.Collections.Generic;
using System.Security.Policy;
using UnityEngine;

public class BoardingSpace : MonoBehaviour
{
    /// <summary>
    /// allowPlayerLoading decides whether a Player-tagged object may be tracked;
    /// onlyAllowPlayerLoading shuts out every other object.
    /// </summary>
    [SerializeField]
    protected bool allowPlayerLoading = true, onlyAllowPlayerLoading = false;

    [SerializeField]
    protected List<PhysicsObject> linkedObjects;
    public List<PhysicsObject> Passengers { get { return linkedObjects; } }
    [SpaceAttribute]
    public bool AnimateBoarding;
    [SerializeField]
    protected Transform modifiedLoadedPos, modifiedUnloadedPos;
    [SerializeField]
    protected float animationTime;

    private MovingPlatform platform;

    private void Awake()
    {
        // Awake replaces any serialized list, so tracking starts empty and holds only what the
        // trigger adds.
        linkedObjects = new List<PhysicsObject>();
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        PhysicsObject collider = collision.GetComponent<PhysicsObject>();

        if (!collider || linkedObjects.Contains(collider))
            return;

        // && binds tighter than ||, so a Player is added only when allowPlayerLoading is set, and
        // anything else only when onlyAllowPlayerLoading is clear; with both flags true a player
        // is added and a crate is not.
        if (collider.CompareTag("Player") && allowPlayerLoading || !collider.CompareTag("Player") && !onlyAllowPlayerLoading)
            linkedObjects.Add(collider);
    }
    void OnTriggerExit2D(Collider2D collision)
    {
        PhysicsObject collider = collision.GetComponent<PhysicsObject>();

        if (collider != null && linkedObjects.Contains(collider))
            linkedObjects.Remove(collider);
    }

    public void Board(bool loading, PlatformLever lastLeverUsed)
    {
        // The platform is looked up on the first Board call and cached for later calls.
        if (platform == null)
            platform = GetComponentInParent<MovingPlatform>();

        // A single sequence serves all non-player passengers; each move is inserted at time 0, so
        // they run side by side.
        Sequence mainSq = DOTween.Sequence();
        foreach (PhysicsObject physicsObject in platform.BoardedPassengers)
        {
            physicsObject.DisableVerticalGravity();

            if (physicsObject.CompareTag("Player"))
            {
                PlayerController.Instance.StartCoroutine(BoardPlayerAnimation(loading, lastLeverUsed));
            }
            else
            {
                Interactable interactable = physicsObject.GetComponentInChildren<Interactable>();
                mainSq.Insert(0, physicsObject.transform.DOMove(loading? modifiedLoadedPos.position : modifiedUnloadedPos.position, animationTime));

                physicsObject.GetComponent<Animator>().SetTrigger(loading? "Load" : "Unload");
                if (interactable != null && loading)
                    interactable.gameObject.SetActive(false);

                // DOTween keeps only the last OnComplete assigned, so this logic runs once for the
                // whole sequence, not once per passenger.
                mainSq.OnComplete(() =>
                {
                    if (!loading)
                    {
                        // Unloading re-enables gravity and the Interactable of every boarded
                        // passenger, including ones searched out while inactive.
                        foreach (PhysicsObject p_phys in platform.BoardedPassengers)
                        {
                            p_phys.ReactivateVerticalGravity();

                            Interactable p_interactable = p_phys.GetComponentInChildren<Interactable>(true);
                            if (p_interactable != null)
                                p_interactable.gameObject.SetActive(true);
                        }

                        lastLeverUsed.GetComponentInChildren<Interactable>(true).gameObject.SetActive(true);
                    }
                    else
                    {
                        platform.MoveToNextStage();
                    }
                });
            }

            // The method is called by name string, so renaming either target breaks it silently;
            // it fires 0.35 s after loading starts or 0.15 s after unloading starts, once per
            // passenger.
            Invoke(loading? "MoveBehindForeground" : "MoveToOriginalOrder", loading?0.35f:0.15f);
        }
    }

    /// <summary>
    /// Places passengers one step above the platform sprite, for example platform order 5 gives
    /// passengers 6.
    /// </summary>
    private void MoveBehindForeground()
    {
        foreach (PhysicsObject physicsObject in platform.BoardedPassengers)
        {
            physicsObject.SpriteRenderer.sortingOrder = platform.GetComponent<SpriteRenderer>().sortingOrder + 1;
        }
    }
    private void MoveToOriginalOrder()
    {
        foreach (PhysicsObject physicsObject in platform.BoardedPassengers)
        {
            physicsObject.SpriteRenderer.sortingOrder = physicsObject.DefaultSortingOrder;
        }
    }


    /// <summary>
    /// The player walks vertically for a fixed 1 s, linear and on the fixed update; boarding blocks
    /// the controller first, while unloading instead pulls the sprite to order 100 so it draws in
    /// front.
    /// </summary>
    private IEnumerator BoardPlayerAnimation(bool boarding, PlatformLever lastLeverUsed)
    {
        if (!boarding)
            PlayerController.Instance.SpriteRenderer.sortingOrder = 100;
        else
            PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.BLOCKED);

        float time = 1;
        PlayerController.Instance.Animator.Play(boarding? "BACK WALK" : "FRONT WALK");
        PlayerController.Instance.transform.DOMoveY(boarding ? modifiedLoadedPos.position.y : modifiedUnloadedPos.position.y, time)
            .SetEase(Ease.Linear).SetUpdate(UpdateType.Fixed);
        // Waits exactly the tween time so the idle animation and the follow-up steps start when
        // the move ends.
        yield return new WaitForSeconds(time);


        PlayerController.Instance.Animator.Play("IDLE");
        // The controller returns to NORMAL only on unloading; after boarding the player stays
        // BLOCKED while the platform moves.
        if (!boarding)
        {        
            foreach (PhysicsObject p_phys in platform.BoardedPassengers)
            {
                p_phys.ReactivateVerticalGravity();
            }

            lastLeverUsed.GetComponentInChildren<Interactable>(true).gameObject.SetActive(true);

            PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
        }
        else
        {
            PlayerController.Instance.SpriteRenderer.sortingOrder = platform.SpriteRenderer.sortingOrder + 1;
            platform.MoveToNextStage();
        }
    }
}
