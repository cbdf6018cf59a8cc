/*
 * Hooks the director's played and stopped events for cutscene setup and teardown. On play it
 * raises a static cutscene flag, hides the UI or shows cinematic bars according to the flags, and
 * moves the Cinemachine brain to LateUpdate. It then invokes onPlayAction and blocks a player in
 * the normal state. On stop it hides the bars, restores FixedUpdate, invokes onEndAction and
 * unblocks a player still blocked. Subscriptions follow enable and disable, so a disabled
 * component misses these events.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Events;
using Cinemachine;

//Description: To automatically call UnityEvents during a timeline cutscene, added through CutscenesManager.cs.

[RequireComponent(typeof(PlayableDirector))]
public class OnPlayableDirectorEvents : MonoBehaviour
{
    private PlayableDirector director;

    public bool blockPlayer = true;
    public bool doNotActivateBars;
    public bool doNotTurnOffUI;

    public UnityEvent onPlayAction;
    public UnityEvent onEndAction;

    public static bool InTimelineCutscene;

    private void Awake()
    {
        director = GetComponent<PlayableDirector>();
    }

    private void OnEnable()
    {
        director.played += OnPlay;
        director.stopped += OnStop;
    }

    private void OnDisable()
    {
        director.played -= OnPlay;
        director.stopped -= OnStop;
    }

    private void OnPlay(PlayableDirector d)
    {
        if (d != director) return;

        InTimelineCutscene = true;

        // With bars skipped, UI is hidden unless doNotTurnOffUI is set; with both flags set,
        // neither UI nor bars change here.
        if (doNotActivateBars && !doNotTurnOffUI)
        {
            UIManager.Instance.ToggleOnScreenUI(false, false);
        }
        else if (!doNotActivateBars)
        {
            CameraManager.Instance.ToggleCinematicBars(true, 0.5f);
        }

        //THIS IS FOR THE FORCE REFRESH

        CameraManager.Instance.CinemachineBrain.m_UpdateMethod = CinemachineBrain.UpdateMethod.LateUpdate;
        CameraManager.Instance.CinemachineBrain.m_BlendUpdateMethod = CinemachineBrain.BrainUpdateMethod.LateUpdate;

        onPlayAction?.Invoke();

        // Only a player in the normal state is blocked, so a player in any other state keeps it.
        if (blockPlayer && PlayerController.Instance != null && PlayerController.Instance.CharacterState == CharacterController2D.State.NORMAL)
        {
            PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.BLOCKED);
        }
    }

    private void OnStop(PlayableDirector d)
    {
        if (d != director) return;

        InTimelineCutscene = false;
        // Without a player, the camera, end event and player state are left as they are; the
        // static flag is already cleared above.
        if (PlayerController.Instance == null) return;

        CameraManager.Instance.ToggleCinematicBars(false, 0.5f);

        //THIS IS FOR THE FORCE REFRESH

        CameraManager.Instance.CinemachineBrain.m_UpdateMethod = CinemachineBrain.UpdateMethod.FixedUpdate;
        CameraManager.Instance.CinemachineBrain.m_BlendUpdateMethod = CinemachineBrain.BrainUpdateMethod.FixedUpdate;

        onEndAction?.Invoke();

        // Checked after onEndAction, so a state that action sets to something other than blocked
        // is kept.
        if (PlayerController.Instance.CharacterState == CharacterController2D.State.BLOCKED)
        {
            PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
        }
    }
}
