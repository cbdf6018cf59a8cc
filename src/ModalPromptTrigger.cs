/*
 * Holds inspector-set content for a modal prompt and passes it to UIManager's modal window,
 * optionally as soon as the object is enabled.
 */
using UnityEngine;
using UnityEngine.Events;

public class ModalPromptTrigger : MonoBehaviour
{
    [SerializeField] string titleToShow;
    [SerializeField] Sprite imageToShow;
    [SerializeField] string descriptionToShow;
    [SerializeField] ModalWindow.Layout layout;
    [SerializeField] string leftButtonText;
    [SerializeField] string middleButtonText;
    [SerializeField] string rightButtonText;
    [SerializeField] bool triggerOnEnable;

    /// <summary>
    /// One event per button, left to right; the last event also runs when the window is closed with
    /// its close button.
    /// </summary>
    public UnityEvent[] OnButtonClicks;

    void OnEnable()
    {
        if (triggerOnEnable) TriggerModalPrompt();
    }

    public void TriggerModalPrompt(bool setPlayerUIState = true)
    {
        // Always three entries, so the length of OnButtonClicks decides how many buttons appear.
        string[] buttonsText = new string[3] { leftButtonText, middleButtonText, rightButtonText };

        UIManager.Instance.ShowModalWindow(
           layout,
           titleToShow,
           imageToShow,
           descriptionToShow,
           OnButtonClicks,
           buttonsText,
           true);
    }
}
