/*
 * Shows one of four child key prompts at random and tests whether the matching control of a bound
 * input action is pressed. StartNewEvent picks the child and control index together, hides the
 * other children, and never repeats the previous pick back to back until ResetIndex clears it.
 * When given a positive time, it also runs a timer animator scaled to that time; EndCurrentEvent
 * hides everything again.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class QTEEvent : MonoBehaviour
{
    [SerializeField]
    private InputActionReference actionReference;
    [SerializeField]
    private Animator timer;
    private int lastIndex = -1;
    private int targetBindingIndex;
    private GameObject lastKeyActive;

    public bool IsCorrectInput()
    {
        // Uses the same index as the chosen child, so child order must match the order of the
        // action's controls.
        return actionReference.action.controls[targetBindingIndex].IsPressed();
    }
    public SpriteRenderer CurrentKey { get => lastKeyActive.GetComponent<SpriteRenderer>(); }

    public void StartNewEvent(float timeToPress = -1f)
    {
        // A repeat is bumped to the next index with wrap-around, e.g. last 3 and roll 3 gives 0.
        int nextIndex = Random.Range(0, 4);
        if (nextIndex == lastIndex)
        {
            nextIndex = (nextIndex + 1) % 4;
        }
        lastIndex = nextIndex;

        targetBindingIndex = nextIndex;
        lastKeyActive = transform.GetChild(targetBindingIndex).gameObject;
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(false);
        }
        lastKeyActive.SetActive(true);
        gameObject.SetActive(true);
        if (timeToPress <= 0) return;
        // Speed is the inverse of the window, e.g. 2 seconds gives 0.5, stretching a one-second
        // timer clip to two seconds.
        timer.speed = 1 / timeToPress;
        ShowTimer(true);
    }
    public void EndCurrentEvent()
    {
        ShowTimer(false);
        lastKeyActive.SetActive(false);
        gameObject.SetActive(false);
    }

    public void PreviewQTE(bool show)
    {
    }
    public ButtonPrompt CurrentButtonPrompt { get => lastKeyActive.GetComponent<ButtonPrompt>(); }
    public void ShowTimer(bool show)
    {
        timer.gameObject.SetActive(show);
    }
    public void ResetIndex()
    {
        lastIndex = -1;
    }
}
