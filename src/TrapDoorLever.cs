/*
 * Lets the player toggle a set of trap doors, unless the attached RepairableObject reports broken.
 * Each door's state is read from the name of its current animation clip on layer 0.
 */
using UnityEngine;
using FMODUnity;

[RequireComponent(typeof(RepairableObject))]
public class TrapDoorLever : AIUsable, IUsable
{
    [SerializeField] private GameObject[] linkedTrapDoors;
    [SerializeField] EventReference OnTriggerSFX;
    private bool[] trapDoorsOpened;
    private RepairableObject repairable;

    protected override void OnEnable()
    {
        if (repairable == null)
            repairable = GetComponent<RepairableObject>();

        base.OnEnable();
    }
    public bool IsInteractable()
    {
        return true;
    }

    public void OnInteract()
    {
        if (repairable.GetStatus() == IRepairable.RepairStatus.BROKEN)
            return;

        if(!OnTriggerSFX.IsNull)
            RuntimeManager.PlayOneShotAttached(OnTriggerSFX, gameObject);

        Animator.SetTrigger("Activate");

        // open/close all linked trap doors
        foreach (GameObject trapDoor in linkedTrapDoors)
        {
            Collider2D trapDoorCollider = trapDoor.GetComponent<Collider2D>();
            Animator trapDoorAnimator = trapDoor.GetComponent<Animator>();

            AnimatorClipInfo[] clipInfo = trapDoorAnimator.GetCurrentAnimatorClipInfo(0);

            Debug.Log(clipInfo[0].clip.name);

            // A clip name containing "Un" means unlocked: the door gets the Lock trigger and its
            // collider enabled; otherwise Unlock with the collider disabled. Each door needs a
            // Collider2D and an Animator playing a clip.
            bool isUnlocked = clipInfo[0].clip.name.Contains("Un");

            trapDoorAnimator.SetTrigger(isUnlocked ? "Lock" : "Unlock");
            trapDoorCollider.enabled = isUnlocked;
        }
    }

    public void OnConfirm(ItemObject withItem = null) { }

    public void OnCancel() { }
}
