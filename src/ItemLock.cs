/*
 * A lock that opens once every linked ItemRecipient is solved. While enabled it listens to the
 * static OnTriedSolution event, adds newly solved recipients to solvedRecipients and sends the
 * count to the Animator's "Solved" integer. When the count reaches the number of linked
 * recipients, its loop sound stops, the hidden gatherable's loop starts, and it unsubscribes. The
 * hidden object is exposed through IHidingSpot.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Pathfinding;
using UnityEngine;

public class ItemLock : MonoBehaviour, IHidingSpot
{
    [SerializeField]
    private ItemRecipient[] linkedRecipients;
    [SerializeField]
    private List<ItemRecipient> solvedRecipients;

    [SpaceAttribute]
    [SerializeField]
    private GameObject optionalItemHidden;

    [SerializeField]
    private EventReference LoopEventSFX;
    private FMOD.Studio.EventInstance loopSFXPlaying;

    Animator animator;

    private void OnEnable()
    {
        animator = GetComponent<Animator>();
        ItemRecipient.OnTriedSolution += CheckUnlock;

        PlayLoopingSFX();
    }
    private void OnDisable()
    {
        StopLoopingSFX();
        ItemRecipient.OnTriedSolution -= CheckUnlock;
    }

    private void CheckUnlock()
    {
        foreach (ItemRecipient i in linkedRecipients)
        {
            // Recipients are only ever added here, so one emptied after being solved still counts
            // toward opening.
            if (i.Solved && !solvedRecipients.Contains(i))
            {
                solvedRecipients.Add(i);
                animator.SetInteger("Solved", solvedRecipients.Count);
            }
        }

        // For example, with three linked recipients the lock opens on the call where the third is
        // recorded and the count equals 3.
        if (solvedRecipients.Count == linkedRecipients.Length)
        {
            StopLoopingSFX();

            if (optionalItemHidden != null)
            {
                GatherableObject gatherable = optionalItemHidden.GetComponent<GatherableObject>();
                if (gatherable != null)
                    gatherable.PlayLoopingSFX();
            }
            ItemRecipient.OnTriedSolution -= CheckUnlock;
        }
    }

    public GameObject GetWorldItemHidden()
    {
        return optionalItemHidden;
    }

    #region SFX
    protected virtual void PlayLoopingSFX()
    {
        if (LoopEventSFX.IsNull) return;

        loopSFXPlaying = RuntimeManager.CreateInstance(LoopEventSFX);
        RuntimeManager.AttachInstanceToGameObject(loopSFXPlaying, transform, false);

        loopSFXPlaying.start();
    }
    protected virtual void StopLoopingSFX()
    {
        if (!loopSFXPlaying.isValid()) return;

        loopSFXPlaying.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        loopSFXPlaying.release();
    }
    #endregion
}
