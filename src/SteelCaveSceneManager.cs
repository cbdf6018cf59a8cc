/*
 * Enforces the steel cave's stealth rule. While the cave is enabled, any field of view that
 * catches the player starts a fade that sends the player back through the doorway and returns the
 * bats to NORMAL. Enabling also switches the music area and exposes a Lua function that turns off
 * every field of view and stops the catch handling. Disabling undoes both, restores the music area
 * and returns the wagon to its position at Awake.
 */
using FMODUnity;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using System.Collections;
using UnityEngine;
using Lua = PixelCrushers.DialogueSystem.Lua;

public class SteelCaveSceneManager : MonoBehaviour
{
    [SerializeField] MusicAndAmbiancePlayer musicPlayer;
    [SerializeField] GameObject[] FOVs;
    [SerializeField] DoorwayPoint doorway; 
    [SerializeField] PatrolAgent[] bats;
    [SerializeField] Transform wagon;
    Vector3 originalWagonPosition;

    void Awake()
    {
        originalWagonPosition = wagon.position;
    }
    private void OnEnable()
    {
        // OnCaughtPlayer is static, so this handler must be removed in OnDisable to stop a
        // disabled cave from reacting.
        FieldOfView.OnCaughtPlayer += KickOutOfCave;
        Lua.RegisterFunction("DeactivateSteelCaveFOV", this, SymbolExtensions.GetMethodInfo(() => DeactivateFOV()));
        musicPlayer.SwitchArea(1);
    }

    private void OnDisable()
    {
        FieldOfView.OnCaughtPlayer -= KickOutOfCave;
        Lua.UnregisterFunction("DeactivateSteelCaveFOV");
        musicPlayer.SwitchArea(0);

        wagon.position = originalWagonPosition;
    }

    void DeactivateFOV()
    {
        foreach (GameObject fov in FOVs)
        {
            fov.SetActive(false);
        }

        // Catches stop being handled from this point on, although a later OnEnable subscribes
        // again.
        FieldOfView.OnCaughtPlayer -= KickOutOfCave;
    }

    void KickOutOfCave()
    {
        StartCoroutine(KickPlayerCoroutine());
    }

    IEnumerator KickPlayerCoroutine()
    {
        // Waits for any running conversation to finish before the player is blocked.
        if (DialogueManager.Instance.activeConversation != null)
        {
            yield return new WaitUntil(() => DialogueManager.Instance.activeConversation == null);
        }

        PlayerController.Instance.DisableVerticalGravity();
        PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.BLOCKED);
        CameraManager.Instance.FadeBlack(true, 0.5f);
        yield return new WaitForSeconds(0.75f);
        // The room change happens 0.75 s in, after the 0.5 s fade to black has run.
        doorway.ChangeRoom(PlayerController.Instance.ObjectSprite, 100);
        CameraManager.Instance.FadeBlack(false, 0.5f);
        PlayerController.Instance.ReactivateVerticalGravity();
        PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
        // Clears the static caught flag and puts every bat back into NORMAL.
        FieldOfView.CaughtPlayer = false;


        foreach (PatrolAgent bat in bats)
        {
            bat.NPCController.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
        }
    }
}
