/*
 * Horn that puts the player in the USING state and starts the interaction sound attached to this
 * object. It fires three camera impulses one second apart, then returns the player to NORMAL and
 * stops the sound with a fade. Interacting again restarts the coroutine, and cancelling stops it
 * early with the same cleanup.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

/// <summary>
/// Horn that triggers a screenshake
/// </summary>
public class SneakyHorn : UsableObject
{
    private EventInstance hornSFXInstance;
    private CinemachineImpulseSource impulseSource;

    private bool blowingHorn = false;
    private Coroutine blowingHornCoroutine;

    protected override void OnEnable()
    {
        base.OnEnable();
        impulseSource = GetComponent<CinemachineImpulseSource>();
    }

    public override void OnInteract()
    {
        if (blowingHorn) return;

        // A running blow is stopped so only one coroutine drives the player state and the
        // impulses.
        if (blowingHornCoroutine != null)
        {
            StopCoroutine(blowingHornCoroutine);
        }

        blowingHornCoroutine = StartCoroutine(BlowHorn());
    }

    public override void OnCancel()
    {
        if (blowingHorn) return;

        if (blowingHornCoroutine != null)
        {
            StopCoroutine(blowingHornCoroutine);
        }
        PlayerController.Instance.SwitchCharacterControllerState(PlayerController.State.NORMAL);

        // isValid guards against a horn with no sound set, whose instance was never created.
        if (hornSFXInstance.isValid())
        {
            hornSFXInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            hornSFXInstance.release();
        }
    }

    private IEnumerator BlowHorn()
    {
        PlayerController.Instance.SwitchCharacterControllerState(PlayerController.State.USING);

        if (!startInteractionSFX.IsNull)
        {
            hornSFXInstance = RuntimeManager.CreateInstance(startInteractionSFX);
            RuntimeManager.AttachInstanceToGameObject(hornSFXInstance, transform);
            hornSFXInstance.start();
        }

        // There are three pulses at strength 1 with the wait after each, so a full blow lasts
        // about three seconds.
        for (int i = 0; i < 3; i++)
        {
            if (impulseSource != null)
            {
                ImpulseOverride.GenerateImpulse(impulseSource, 1f);
            }
            yield return new WaitForSeconds(1f);
            blowingHorn = false;
        }

        PlayerController.Instance.SwitchCharacterControllerState(PlayerController.State.NORMAL);

        if (hornSFXInstance.isValid())
        {
            hornSFXInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            hornSFXInstance.release();
        }
    }
}
