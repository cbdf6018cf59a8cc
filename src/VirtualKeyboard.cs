/*
 * Shows an on-screen keyboard that edits a linked input field whenever the active control scheme
 * is not "Keyboard". Each time it is enabled it builds buttons from one prefab: an upper-case and
 * a lower-case button for each letter, plus Backspace, Enter and Shift. It destroys them all again
 * on disable. LateUpdate rechecks the control scheme every frame to show or hide the keys, lock
 * the field against direct typing and keep UI focus on a key. The capsLock object's active state
 * records which case is showing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using PixelCrushers.DialogueSystem;
using UnityEngine.InputSystem;

public class VirtualKeyboard : MonoBehaviour
{
    /// <summary>
    /// Set to whichever keyboard last started or was enabled; cleared on disable only if it still
    /// points at this one.
    /// </summary>
    public static VirtualKeyboard ActiveKeyboard;

    [SerializeField] private WTIHUIInputField input;

    [Space(5)]
    [SerializeField] private GameObject keyboardParent;
    [SerializeField] private Image keyboardBackground;
    [SerializeField] private GameObject upperCaseParent;
    [SerializeField] private GameObject lowerCaseParent;
    [SerializeField] private Transform otherButtonsParent;
    [SerializeField] private GameObject capsLock;

    [Space(5)]
    [SerializeField] private GameObject buttonPrefab;

    private GameObject shiftButton;
    private string alphabet = "abcdefghijklmnopqrstuvwxyz";
    /// <summary>
    /// Guards OnEnable, which Unity calls before Start on the first activation, so the keys are not
    /// built twice then.
    /// </summary>
    private bool started;
    
    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Input System callback; it acts only in the performed phase, so one key press removes one
    /// character rather than one per phase.
    /// </summary>
    public void RemoveLastCharacter(InputAction.CallbackContext callbackContext)
    {
        if (!callbackContext.performed || this.input.inputField.text.Length == 0) return;
        this.input.inputField.text = this.input.inputField.text.Remove(this.input.inputField.text.Length - 1, 1);
    }
    
    void Start()
    {
        ActiveKeyboard = this;
        if (GameManager.Instance.InputHandler == null)
        {
            GameManager.Instance.InputHandler = PlayerInput.GetPlayerByIndex(0);
        }

        // Falls back to the "Keyboard" scheme when no scheme was recorded.
        GameManager.Instance.InputHandler.SwitchCurrentControlScheme(SceneHandler.LastControlScheme ?? "Keyboard");

        GenerateKeyboard();
        
        // Starts in upper case so the first letter is capitalised; the first upper-case key gets
        // focus.
        lowerCaseParent.SetActive(false);

        EventSystem.current.SetSelectedGameObject(upperCaseParent.transform.GetChild(0).gameObject);
        started = true;
    }

    private void OnEnable()
    {
        if (!started) return;
        ActiveKeyboard = this;
        GenerateKeyboard();
        // Case is reset to upper case on every re-enable, whatever was showing when it was
        // disabled.
        upperCaseParent.SetActive(true);
        lowerCaseParent.SetActive(false);
        EventSystem.current.SetSelectedGameObject(upperCaseParent.transform.GetChild(0).gameObject);
    }

    private void GenerateKeyboard()
    {
        // Letter i goes to child index i in both case parents, so the same index gives the same
        // letter in either case; SwitchCapitalization depends on that pairing.
        foreach (char t in alphabet)
        {
            var b = Instantiate(buttonPrefab, upperCaseParent.transform);
            var b2 = Instantiate(buttonPrefab, lowerCaseParent.transform);
            b.GetComponent<VirtualKeyboardButton>().SetButton(t.ToString().ToUpper());
            b2.GetComponent<VirtualKeyboardButton>().SetButton(t.ToString());

            b.GetComponent<Button>().onClick.AddListener(ButtonPress);
            b2.GetComponent<Button>().onClick.AddListener(ButtonPress);
        }

        var backspace = Instantiate(buttonPrefab, otherButtonsParent);
        var enter = Instantiate(buttonPrefab, otherButtonsParent);
        shiftButton = Instantiate(buttonPrefab, otherButtonsParent);

        backspace.GetComponent<VirtualKeyboardButton>().SetButton("Backspace", true);
        enter.GetComponent<VirtualKeyboardButton>().SetButton("Enter", true);
        shiftButton.GetComponent<VirtualKeyboardButton>().SetButton("Shift", true);

        backspace.GetComponent<Button>().onClick.AddListener(Backspace);
        enter.GetComponent<Button>().onClick.AddListener(ValidateInput);
        shiftButton.GetComponent<Button>().onClick.AddListener(SwitchCapitalization);
    }

    /// <summary>
    /// Buttons are destroyed on disable and rebuilt in Start or on re-enable, so each activation
    /// does not stack a second set of keys.
    /// </summary>
    private void OnDisable()
    {
        foreach (Transform t in upperCaseParent.transform)
        {
            Destroy(t.gameObject);
        }

        foreach (Transform t in lowerCaseParent.transform)
        {
            Destroy(t.gameObject);
        }

        foreach (Transform t in otherButtonsParent.transform)
        {
            Destroy(t.gameObject);
        }

        if (ActiveKeyboard == this) ActiveKeyboard = null;
    }

    private void LateUpdate()
    {
        // Any scheme other than "Keyboard" (a gamepad, for example) shows the on-screen keys and
        // makes the field read-only.
        var showKeyboard = GameManager.Instance.InputHandler.currentControlScheme != "Keyboard";

        keyboardParent.SetActive(showKeyboard);
        keyboardBackground.enabled = showKeyboard;
        capsLock.SetActive(showKeyboard && upperCaseParent.activeInHierarchy);
        input.inputField.textMeshProInputField.readOnly = showKeyboard;

        if (showKeyboard)
        {
            // If focus has left the keys, it is pulled back to the first key of the case now
            // showing, so navigation always has a target.
            if (EventSystem.current.currentSelectedGameObject == null ||
                EventSystem.current.currentSelectedGameObject.GetComponent<VirtualKeyboardButton>() == null)
            {
                GameObject firstButtonX = upperCaseParent.activeInHierarchy
                    ? upperCaseParent.transform.GetChild(0).gameObject
                    : lowerCaseParent.transform.GetChild(0).gameObject;
                    
                EventSystem.current.SetSelectedGameObject(firstButtonX);
            }
        }
        else if (EventSystem.current.currentSelectedGameObject != input.inputField.gameObject)
        {
            EventSystem.current.SetSelectedGameObject(input.inputField.gameObject);
        }

        // Drops to lower case once a character other than a space has been typed in upper case.
        // For example, typing "J" gives "J" and then lower case. It toggles only once, since
        // capsLock then turns off.
        if (showKeyboard && capsLock.activeInHierarchy &&
            input.inputField.text.Length != 0 &&
            input.inputField.text[input.inputField.text.Length - 1] != ' ')
        {
            SwitchCapitalization();
        }
    }

    #region Actions
    
    public void ButtonPress()
    {
        if (EventSystem.current.currentSelectedGameObject == null) return;
        // Typing stops at the field's character limit with a localised error instead of a new
        // character.
        if (input.inputField.text.Length >= input.inputField.textMeshProInputField.characterLimit)
        {
            input.ShowError(DialogueManager.GetLocalizedText("Input_Too_Long_Error")); // Input limit exceeded
            return;
        }
        
        var clickedButton = EventSystem.current.currentSelectedGameObject.GetComponent<VirtualKeyboardButton>();
        // The character appended is still the one on the button captured above, even when the
        // layout flips to upper case for an empty field.
        if (input.inputField.text.Length == 0 && !upperCaseParent.activeInHierarchy)
        {
            SwitchCapitalization();
        }

        input.inputField.text += clickedButton.LinkedCommand;
    }

    public void Backspace()
    {
        if (input.inputField.text.Length < 1) return;
        input.inputField.text = input.inputField.text.Substring(0, input.inputField.text.Length - 1);
    }

    public void ValidateInput()
    {
        input.AcceptTextInput();
    }
    
    public void SwitchCapitalization()
    {
        // capsLock being active means the upper-case keys are showing; the three objects are
        // flipped together.
        var currentCaps = capsLock.activeInHierarchy;
        upperCaseParent.SetActive(!currentCaps);
        lowerCaseParent.SetActive(currentCaps);
        capsLock.SetActive(!currentCaps);

        // If the focused key was a letter that is now hidden, focus moves to the key at the same
        // index in the case now shown; focus on Backspace, Enter or Shift is left alone.
        if (!EventSystem.current.currentSelectedGameObject.transform.parent.gameObject.activeInHierarchy)
        {
            int index = EventSystem.current.currentSelectedGameObject.transform.GetSiblingIndex();

            GameObject nextButton = upperCaseParent.activeInHierarchy
                ? upperCaseParent.transform.GetChild(index).gameObject
                : lowerCaseParent.transform.GetChild(index).gameObject;

            EventSystem.current.SetSelectedGameObject(nextButton);
        }
    }
    #endregion
}
