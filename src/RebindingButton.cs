/*
 * Wires one button in the rebinding menu to the RebindingUI found among its parents. Awake copies
 * the serialized action and binding index into the ButtonPrompt, hides the waiting indicator and
 * registers a click handler that plays an optional sound, then passes the action, index, prompt
 * and indicator to RebindingUI.StartRebinding. Selecting the button plays an optional highlight
 * sound.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using FMODUnity;

/// <summary>
/// Class <c>RebindingButton</c> used to script the rebinding process
/// </summary>
public class RebindingButton : MonoBehaviour, ISelectHandler
{
    [SerializeField] private ButtonPrompt buttonPrompt;
    [SerializeField] private GameObject waitingForInputObject;

    [Space]
    [SerializeField] private InputActionReference actionReference;

    /// <summary>
    /// Offset that RebindingUI.FindRealBindingIndex adds to the index of the first binding matching
    /// the current control scheme: a value of 2 with a first match at 4 rebinds binding 6.
    /// </summary>
    [Tooltip("If this binding is an axis, then you need to specific a control index in order to get the right one")]
    [SerializeField] private int bindingIndex = 0;

    [Space]
    [SerializeField] private EventReference OnHighlightSFX;
    [SerializeField] private EventReference OnSelectSFX;

    RebindingUI rebindingUI;
    TextMeshProUGUI text;    

    private void Awake()
    {
        rebindingUI = GetComponentInParent<RebindingUI>();
        buttonPrompt.actionReference = actionReference;
        buttonPrompt.bindingIndex = bindingIndex;
        waitingForInputObject.SetActive(false);

        //Add listener to perform rebinding functionality in diferent menu
        GetComponent<Button>().onClick.AddListener(() =>
        {
            if (!OnSelectSFX.IsNull)
            {
                RuntimeManager.PlayOneShot(OnSelectSFX);
            }
            rebindingUI.StartRebinding(buttonPrompt.actionReference.action, buttonPrompt.bindingIndex, buttonPrompt.gameObject, waitingForInputObject);
        });        
    }

    private void OnEnable()
    {
        // The label key comes from the object name with spaces turned to underscores, and it is
        // refreshed on every enable.
        if (text is null) { text = GetComponentInChildren<TextMeshProUGUI>(); }
        text.text = PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText("Rebinding_Button_" + transform.name.Replace(" ", "_"));
    }

    public void OnSelect(BaseEventData eventData)
    {
        if (!OnHighlightSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(OnHighlightSFX);
        }
    }
}
