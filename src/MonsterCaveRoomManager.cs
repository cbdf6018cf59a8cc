/*
 * Switches the music area while the room is active and, on ResetRoom, runs a timed sequence that
 * fades to black, moves the player to the entrance doorway and fades back in before returning
 * control to the player. It also records the starting positions of its physics objects when it is
 * first enabled.
 */
using Elendow.SpritedowAnimator;
using FMODUnity;
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;

public class MonsterCaveRoomManager : MonoBehaviour
{
    [SerializeField] MusicAndAmbiancePlayer musicPlayer;
    [SerializeField] public DoorwayPoint entranceDoor;
    [SerializeField] PhysicsObject[] objectToReposition;
    Vector3[] objectPosition;   

    private void OnEnable()
    {
        musicPlayer.SwitchArea(1);

        // Once a non-empty snapshot exists it is kept, so later enables do not overwrite the first
        // recorded positions.
        if (objectPosition != null && objectPosition.Length > 0)
        {
            return;
        }

        objectPosition = new Vector3[objectToReposition.Length];

        for (int i = 0; i < objectToReposition.Length; i++)
        {
            objectPosition[i] = objectToReposition[i].transform.position;
        }
    }

    private void OnDisable()
    {
        musicPlayer.SwitchArea(0);
    }

    public void ResetRoom()
    {
        StartCoroutine(ResetRoomCoroutine());
    }

    IEnumerator ResetRoomCoroutine()
    {
        // Timing: a 0.5 s pause, then a 1 s fade to black, then a 1.25 s wait so the teleport
        // happens after the screen has gone dark.
        yield return new WaitForSeconds(0.5f);
        CameraManager.Instance.FadeBlack(true, 1);
        yield return new WaitForSeconds(1.25f);

        // Only x and y come from the doorway; the player keeps its own z.
        PlayerController.Instance.transform.position = new Vector3(entranceDoor.Position.transform.position.x, entranceDoor.Position.transform.position.y,
                                                                    PlayerController.Instance.transform.position.z);


        yield return new WaitForSeconds(0.25f);
        CameraManager.Instance.FadeBlack(false, 0.5f);
        PlayerController.Instance.Animator.Play("WALK_FRONT_OUT");

        // Waits one frame so the animator reports the newly played state. The next wait then lasts
        // that clip's length, so a 0.8 s walk-out delays the state switch by 0.8 s.
        yield return null;

        yield return new WaitForSeconds(PlayerController.Instance.Animator.GetCurrentAnimatorStateInfo(0).length);
        
        PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
    }
}
