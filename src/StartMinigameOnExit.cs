/*
 * Animator behaviour that starts the player's minigame when its state exits. When priorToFullExit
 * is set, it also starts the minigame once the state's length has passed after entry.
 */
using System.Collections;
using UnityEngine;

public class StartMinigameOnExit : StateMachineBehaviour
{
    [SerializeField] private bool priorToFullExit;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, UnityEngine.Animations.AnimatorControllerPlayable controller)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex, controller);
        if (priorToFullExit)
        {
            // The coroutine runs on the PlayerController, because a StateMachineBehaviour cannot
            // host coroutines itself.
            PlayerController.Instance.StartCoroutine(StartMinigame(stateInfo.length));
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateExit(animator, stateInfo, layerIndex);
        // This call runs whether or not priorToFullExit is set.
        PlayerController.Instance.MinigameController.StartMinigame();
    }

    private IEnumerator StartMinigame(float timeToWait)
    {
        // Waits one frame, then the state's length in scaled seconds.
        yield return null;
        yield return new WaitForSeconds(timeToWait);
        PlayerController.Instance.MinigameController.StartMinigame();
    }
}
