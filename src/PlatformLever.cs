/*
 * Lever that does nothing while its required RepairableObject reports broken. Otherwise it plays
 * its sound and Activate trigger, then starts every linked MovingPlatform and passes itself as the
 * source.
 */
using PixelCrushers;
using PixelCrushers.QuestMachine;
using UnityEngine;
using FMODUnity;

[RequireComponent(typeof(RepairableObject))]
public class PlatformLever : AIUsable, IUsable
{
    [SerializeField]
    private MovingPlatform[] linkedPlatform;
    public bool BlockDuringMovement = true;

    public EventReference OnTriggerSFX;

    RepairableObject repairable;

    protected override void OnEnable()
    {
        // The component is fetched only once, before base.OnEnable runs, so later enables reuse
        // it.
        if (repairable == null)
        {
            repairable = GetComponent<RepairableObject>();
        }
        base.OnEnable();
    }

    public bool IsInteractable()
    {
        return true;
    }

    public void OnInteract()
    {
        if (repairable.GetStatus() == IRepairable.RepairStatus.BROKEN)
        {
            return;
        }

        if (!OnTriggerSFX.IsNull)
        {
            RuntimeManager.PlayOneShotAttached(OnTriggerSFX, gameObject);
        }

        if (Animator != null)
        {
            Animator.SetTrigger("Activate");
        }
        // All linked platforms start on the same pull; an empty array only plays the sound and
        // animation.
        foreach (MovingPlatform platform in linkedPlatform)
        {
            platform.ActivateMovement(this);
        }
    }
    public void OnConfirm(ItemObject withItem = null) {}
    public void OnCancel() {}
}
