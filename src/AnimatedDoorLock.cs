/*
 * Drives a lock whose doors are a set of Animators, each with a PolygonCollider2D whose enabled
 * flag marks that door as closed. A correct solution flips every door between open and closed.
 * After save data loads, each door whose collider is off is played into its open state.
 */
using UnityEngine;

public class AnimatedDoorLock : SpecialUsableLock
{
    [Header("Double Door Lock")]
    [SerializeField] private Animator[] doors;
    private Interactable interactable;
    private Coroutine doorAction;
    /// <summary>
    /// True only when two or more doors are assigned; a null array or a single door gives false.
    /// </summary>
    public override bool HasReversibleDoors { get { return doors != null && doors.Length > 1; } }


    public override void Awake()
    {
        base.Awake();
        interactable = GetComponentInChildren<Interactable>(true);
    }

    protected override void OnSaveDataApplied()
    {
        base.OnSaveDataApplied();
        foreach (var door in doors)
        {
            if (!door.GetComponent<PolygonCollider2D>().enabled)
            {
                door.SetTrigger("Unlock");
                if (interactable != null && blockAfterUnlock)
                {
                    interactable.gameObject.SetActive(false);
                }
            }
        }
    }

    public override void AttemptSolution(bool correct)
    {
        if (doorAction != null)
        {
            StopCoroutine(doorAction);
        }
        if (correct)
        {
            ReverseDoors();
            if (interactable != null && blockAfterUnlock)
            {
                interactable.gameObject.SetActive(false);
            }
        }
    }

    private void ReverseDoors()
    {
        for (int i = 0; i < doors.Length; i++)
        {
            PolygonCollider2D col = doors[i].GetComponent<PolygonCollider2D>();
            col.enabled = !col.enabled;
            // The trigger follows the new collider state: a door whose collider was off is closed
            // with "Lock", and one whose collider was on is opened with "Unlock".
            doors[i].SetTrigger(col.enabled ?  "Lock" : "Unlock");
        }
    }
}
