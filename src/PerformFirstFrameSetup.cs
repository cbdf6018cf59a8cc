/*
 * Calls the animated UI window's FirstFrameSetup on state enter, or on state exit instead when its
 * PerformSetupAfterAnimation returns true.
 */
using UnityEngine;

public class PerformFirstFrameSetup : StateMachineBehaviour
{
    public IUIWindow UIWindow;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The window is looked up once and cached, and the exit hook relies on enter having set
        // it.
        if (UIWindow == null)
        {
            UIWindow = animator.GetComponent<IUIWindow>();
        }
        if (!UIWindow.PerformSetupAfterAnimation())
            UIWindow.FirstFrameSetup();
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (UIWindow.PerformSetupAfterAnimation())
            UIWindow.FirstFrameSetup();
    }
}
