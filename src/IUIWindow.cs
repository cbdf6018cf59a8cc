using UnityEngine;

/// <summary>
/// A window that UIManager can hold as its current window and route input to.
/// </summary>
public interface IUIWindow
{
    void OpenUI();
    void CloseUI();
    bool PerformSetupAfterAnimation();
    void FirstFrameSetup();
    GameObject GetGameObject();
    bool InAnimation();
    bool CanBeCanceled();
    bool PerformedSetup();
    void MainInteraction(bool start);
    void SecondInteraction(bool start);
    void ThirdInteraction(bool start);
}
