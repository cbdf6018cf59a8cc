/*
 * A name-entry field built on the Dialogue System's StandardUIInputField. It strips characters
 * that are not allowed while the player types, shakes the field and plays an error sound on bad
 * input, and flashes localized error text. Accepting is refused while no virtual keyboard is
 * active, while the object is inactive, or while the text is empty. A valid name is capitalized,
 * passed to the base class, and the AcceptedInput sequencer message is sent. The value-changed
 * listener is added in OnEnable and removed in OnDisable, so enable cycles don't stack listeners.
 */
using UnityEngine;
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using System.Text.RegularExpressions;
using FMODUnity;
using UnityEngine.InputSystem;
using TMPro;

public class WTIHUIInputField : StandardUIInputField
{
    [SerializeField] private float flashAppearTime = 0.25f;
    [SerializeField] private float solidTime = 1f;
    [SerializeField] private float flashDisappearTime = 0.75f;
    [SerializeField] private float shakeStrength = 6f;
    [Space]
    [SerializeField]
    private TextMeshProUGUI errorText;
    private Sequence errorFlash, errorShake;
    /// <summary>
    /// Holds the length after the last clean, and CleanInput skips any change that leaves the
    /// length at this value.
    /// </summary>
    private int lastLengthChecked;

    public void OnPressedEnter(InputAction.CallbackContext callbackContext)
    {
        // Input actions also fire for the started and canceled phases; only performed accepts, so
        // one press submits once.
        if(!callbackContext.performed)
        {
            return;
        }
        AcceptTextInput();
    }

    public override void AcceptTextInput()
    {
        if(VirtualKeyboard.ActiveKeyboard == null) { 
            return; 
        }
        if(!gameObject.activeInHierarchy) { 
            return; 
        }

        // Empty input is rejected with sound, shake and message, and the base class is never told
        // to accept.
        if(inputField.text.Length == 0)
        {
            RuntimeManager.PlayOneShot("event:/UI/Input Name Screen/Name Incorrect");
            ShakeInputField();
            ShowError(DialogueManager.GetLocalizedText("Input_Empty_Error"));
            return;
        }
             
        
        inputField.text = WTIHSubtitleUIPanel.CapitalizeCharacterName(inputField.text, false);
        base.AcceptTextInput();
        RuntimeManager.PlayOneShot("event:/UI/Input Name Screen/Name Select");
        Sequencer.Message("AcceptedInput");
        // Clears every listener on controlsChangedEvent once a name is accepted.
        GameManager.Instance.InputHandler.controlsChangedEvent.RemoveAllListeners();
        if(VirtualKeyboard.ActiveKeyboard != null)
            VirtualKeyboard.ActiveKeyboard.gameObject.SetActive(false);
    }

    public void ShowError(string error)
    {
        errorText.text = error;
        // Kills any running flash so a new error restarts the fade in, hold and fade out.
        errorFlash?.Kill();
        errorFlash = DOTween.Sequence();
        errorFlash
        .Append(errorText.DOFade(1f, flashAppearTime))
        .AppendInterval(solidTime)
        .Append(errorText.DOFade(0f, flashDisappearTime));

    }

    protected override void Update()
    {
        // While waiting for keyboard input, focus is forced back onto the field every frame so
        // typing always lands in it.
        if (m_isAwaitingInput && GameManager.Instance.InputHandler.currentControlScheme.Contains("Keyboard"))
        { 
            inputField.ActivateInputField();
            PixelCrushers.UIUtility.Select(inputField.textMeshProInputField);
            //made to remove the esc from showing up on pressing the mouse
            if(inputField.textMeshProInputField.text.Contains((char)27))
            {
                inputField.textMeshProInputField.text = inputField.textMeshProInputField.text.Replace(((char)27).ToString(), "");
            }
        }
        base.Update();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        inputField.textMeshProInputField.placeholder.GetComponent<TextMeshProUGUI>().text = DialogueManager.GetLocalizedText("Enter_Name_Prompt");
        inputField.textMeshProInputField.onValueChanged.AddListener((string _) => CleanInput());
    }


    //Word limitation is done by the inputfield itself
    private void CleanInput()
    {
        int size = inputField.text.Length;
        // Writing the cleaned text back at the end gives a value with this same length, so this
        // guard also keeps that write from being cleaned a second time.
        if(size == lastLengthChecked) //meaning we just removed a character
        {
            return;
        }

        string finalString = inputField.text;

        //Just to be sure we won't have a space at the start or two spaces (only allow one space for character names)
        if (inputField.text.Length > 0)
        {
            // Drops a trailing space when it is the first character, the 10th character, or
            // follows another space. For example, "Ann  " (size 5) loses its last space.
            if (inputField.text[size - 1] == ' ' //cannot start with spaces
                && ((size == 1 || size == 10) || (size > 1 && inputField.text[size - 2] == ' '))) //second letter cannot be a space
                // cannot have names with two spaces. Max characters cannot be a space neither
            {
                finalString = inputField.text.Remove(size - 1);
            }
            else
            {
                //This regex removes undesirable characters in the name. NOT MEANT TO BE REALLY RESTRICTIVE
                finalString = Regex.Replace(inputField.text, $"[^A-Za-zА-Яа-я一-龯ぁ-ゟァ-ヿ\\s-[äöüßàâäéèêëîïôöùûüÿçàáâãéêíóôõúçüáéíñóúü]]", "");
            }
        }

        lastLengthChecked = finalString.Length;

        // Any character removed by either rule counts as an error, which plays the incorrect sound
        // and shakes the field; otherwise the typing sound plays.
        var error = size != lastLengthChecked;
        RuntimeManager.PlayOneShot(error ? "event:/UI/Input Name Screen/Name Incorrect" : "event:/UI/Input Name Screen/Name Typing");
        if(error)
            ShakeInputField();
        inputField.text = finalString;
    }

    private void PlayIncorrectEntry()
    {

    }

    private void ShakeInputField()
    {
        // A shake already in progress is left to finish, so rapid bad keystrokes don't restart it.
        if(errorShake.IsActive()) { return; }
        errorShake?.Kill();
        errorShake = DOTween.Sequence();
        errorShake.Append(transform.DOShakePosition(0.25f, shakeStrength, 10, 90f, false, true)
        );
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Removing the listener here pairs with the AddListener in OnEnable.
        inputField.textMeshProInputField.onValueChanged.RemoveAllListeners();
    }
}
