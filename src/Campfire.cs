/*
 * Usable campfire that toggles between lit and unlit. When no one is using it, interacting blocks
 * the player and optionally snaps them to the use position and facing. It then runs a coroutine
 * that plays the start or stop sound and freezes the pick-up animation at its midpoint while the
 * fire animator switches. The coroutine returns control to the player at the end.
 */
using FMODUnity;
using PixelCrushers.DialogueSystem;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Campfire : UsableObject
{
    private GameObject fireSFX;
    [SerializeField] private bool startLit = false;
    private bool lit = false;

    public override void Init()
    {
        base.Init();
        lit = startLit;
        if (startLit)
            Animator.Play("Campfire_Lit");
    }

    public override void OnInteract()
    {
        if (UsedBy != null)
            return;

        PlayerController.Instance.StopMovement();
        PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.BLOCKED);

        Transform playerTransform = PlayerController.Instance.transform;
        //Set position
        if (!freePosition)
            playerTransform.position = new Vector3(Position.transform.position.x, playerTransform.position.y, playerTransform.position.z);
        //Set rotation
        if (shouldForceRotation)
            PlayerController.Instance.transform.eulerAngles = lookLeft ? new Vector3(0, 180, 0) : Vector3.zero;

        // Started on the player's MonoBehaviour, so the coroutine belongs to the player object,
        // not to this one.
        PlayerController.Instance.StartCoroutine(LightFire());
    }

    private IEnumerator LightFire()
    {
        lit = !lit;
        RuntimeManager.PlayOneShotAttached(lit ? startInteractionSFX : stopInteractionSFX, gameObject);
        PlayerController.Instance.Animator.SetTrigger("PickUp");
        // Waiting one frame lets the PickUp trigger take effect before its clip length is read.
        // For example, a 1 s clip gives 0.5 s of play, a 0.5 s freeze, and then 0.5 s more.
        yield return null;
        float totalLength = PlayerController.Instance.Animator.GetCurrentAnimatorStateInfo(0).length;
        yield return new WaitForSeconds(totalLength / 2f);
        PlayerController.Instance.Animator.speed = 0;
        yield return new WaitForSeconds(.25f);
        Animator.SetTrigger("Switch");
        yield return new WaitForSeconds(.25f);
        PlayerController.Instance.Animator.speed = 1;
        yield return new WaitForSeconds(totalLength / 2f);
        PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
    }

    private void StartSound()
    {
        fireSFX.SetActive(true);
    }

    private void StopSound()
    {
        fireSFX.SetActive(false);
    }
}
