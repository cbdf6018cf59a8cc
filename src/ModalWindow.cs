/*
 * A modal dialog with a horizontal or vertical content variant and footer buttons bound to
 * UnityEvents, which scales open and closed from its centre. ShowModalWindow fills in the content
 * and wires the listeners. Every button's listener plays a sound, starts the close animation, and
 * runs its action only after the window has shrunk and been deactivated. FirstFrameSetup chooses
 * the initial selection, and LateUpdate plays a highlight sound when the selection changes.
 * OnDisable clears listeners, restores the earlier selection and returns the player to its normal
 * state.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;
using FMODUnity;

public class ModalWindow : SimpleUIWindow
{
    [SerializeField] EventReference OnHighlightSFX, OnClickSFX;

    public enum Layout { Horizontal, Vertical }

    [Header("Main")]
    [SerializeField] GameObject header;
    [SerializeField] TextMeshProUGUI titleText;
    [SerializeField] GameObject footer;
    [SerializeField] Button closeButton;

    [Header("Horizontal Layout Window")]
    [SerializeField] GameObject horizontalContentArea;
    [SerializeField] Image horizontalImage;
    [SerializeField] TextMeshProUGUI horizontalText1, horizontalText2;
    /// <summary>
    /// The character budget for the first horizontal text box; longer descriptions are split across
    /// both boxes.
    /// </summary>
    [SerializeField] int maxCharacterInHorizontalText1 = 120;

    [Header("Vertical Layout Window")]
    [SerializeField] GameObject verticalContentArea;
    [SerializeField] Image verticalImage;
    [SerializeField] TextMeshProUGUI verticalText;

    /// <summary>
    /// Found lazily among the footer's children; their order is matched by index to the actions and
    /// texts.
    /// </summary>
    Button[] buttons;
    /// <summary>
    /// Ends up as the highest-index active button, which HandleCloseLogic treats like the close
    /// button for sound.
    /// </summary>
    Button secondaryCancelButton;
    /// <summary>
    /// lastSelected drives the highlight sound; previouslySelectedObject is restored in OnDisable.
    /// </summary>
    GameObject lastSelected, previouslySelectedObject;

    public void ShowModalWindow(Layout layout, string title, Sprite image, string description, UnityEvent[] actions, string[] buttonsText, bool withSFX)
    {
        // Kills any running tween and zeroes the scale so the open animation grows from nothing.
        animationSequence?.Kill();

        transform.localScale = Vector3.zero;

        gameObject.SetActive(true);

        if (buttons == null) buttons = footer.GetComponentsInChildren<Button>();

        // Moves the window last among its siblings so it draws over them.
        transform.SetAsLastSibling();

        horizontalContentArea.SetActive(layout == Layout.Horizontal);
        verticalContentArea.SetActive(layout == Layout.Vertical);

        // A null or empty title hides the whole header.
        header.SetActive(!string.IsNullOrEmpty(title));
        titleText.text = title;

        Image displayedImage = (layout == Layout.Horizontal) ? horizontalImage : verticalImage;
        displayedImage.gameObject.SetActive(image != null);
        displayedImage.sprite = image;

        if (layout == Layout.Horizontal)
            CreateInlineImageEffect(description);
        else
        {
            verticalText.gameObject.SetActive(!string.IsNullOrEmpty(description));
            verticalText.text = description;
        }

        //Setup what button the player is more likely to use
        //If there is a 'second button'/'third button' active, then the player uses that as choice option
        //If not, use 'first button'
        //Then for 'close button' we ensure we remove listeners and update listener
        for (int i = 0; i < buttons.Length; i++)
        {
            // A button shows only when it has both an action and a text. With 2 actions and 3
            // texts, buttons 0 and 1 show and buttons[1] becomes the secondary cancel.
            bool active = i < actions.Length && i < buttonsText.Length;
            buttons[i].gameObject.SetActive(active);
            if (active) secondaryCancelButton = buttons[i];

            if (buttons[i].gameObject.activeInHierarchy)
            {
                buttons[i].GetComponentInChildren<TextMeshProUGUI>().text = buttonsText[i];
                AddListenerToButton(buttons[i], actions[i].Invoke);
            }
        }

        // The close button reuses the last action; with no actions it only closes the window.
        AddListenerToButton(closeButton, (actions != null && actions.Length > 0) ? actions[actions.Length - 1].Invoke : null);

        // Keeps the earlier selection only when there is one, so OnDisable has something to
        // restore.
        if (EventSystem.current.currentSelectedGameObject != null)
            previouslySelectedObject = EventSystem.current.currentSelectedGameObject;

        OpenAnimation();

        if (withSFX && OnOpenSFX.IsNull == false)
            RuntimeManager.PlayOneShot(OnOpenSFX);
    }

    void AddListenerToButton(Button button, System.Action action)
    {
        // Clearing first keeps reopened windows from stacking callbacks.
        button.onClick.RemoveAllListeners();

        button.onClick.AddListener(() =>
        {
            HandleCloseLogic();
            // Time is resumed here only when previousActiveWindow is null.
            if (previousActiveWindow == null) Time.timeScale = 1;
            // SetActive(false) calls OnDisable synchronously, so the action runs after the
            // listeners are cleared and the earlier selection is restored.
            animationSequence.OnComplete(() =>
            {
                (transform as RectTransform).localScale = Vector3.zero;
                gameObject.SetActive(false);
                action?.Invoke();
            });
            animationSequence.Play();

        });
    }

    void HandleCloseLogic()
    {
        animationSequence?.Kill();

        //Depending on the EventSystem selected GameObject, player either clicked 'X' or used controller's 'A'/speciffic button
        //Play FMOD SFX cue according to it
        if ((EventSystem.current.currentSelectedGameObject == closeButton.gameObject
            || (secondaryCancelButton != null && EventSystem.current.currentSelectedGameObject == secondaryCancelButton.gameObject))
            && OnCloseSFX.IsNull == false)
            RuntimeManager.PlayOneShot(OnCloseSFX);
        else if (OnClickSFX.IsNull == false)
            RuntimeManager.PlayOneShot(OnClickSFX);

        EventSystem.current.SetSelectedGameObject(null);

        CloseAnimation();

        Closing = true;
    }

    public override void CloseUI() =>
        closeButton.onClick.Invoke();

    protected override void OnDisable()
    {
        base.OnDisable();

        // Buttons may still be unset if the window is disabled before it is ever shown.
        if (buttons == null) buttons = footer.GetComponentsInChildren<Button>();
        foreach (Button button in buttons) button.onClick.RemoveAllListeners();

        closeButton.onClick.RemoveAllListeners();

        if (previouslySelectedObject != null)
            EventSystem.current.SetSelectedGameObject(previouslySelectedObject);

        if (PlayerPawn.Instance != null)
            PlayerPawn.Instance.State = CharacterController2D.State.NORMAL;
    }

    void CreateInlineImageEffect(string description)
    {
        horizontalText1.gameObject.SetActive(true);
        // With a budget of 120, a 150-character description turns on the second box.
        horizontalText2.gameObject.SetActive(description.Length > maxCharacterInHorizontalText1);

        horizontalText1.text = description;
        if (horizontalText2.gameObject.activeInHierarchy)
        {
            horizontalText1.text = horizontalText2.text = "";
            // Only word lengths are counted, not spaces. Once the running total passes the budget,
            // that word and every later one go to the second box: words of 100 and 30 characters
            // give totals of 100, so box 1, and 130, so box 2. Each word keeps a trailing space.
            string[] words = description.Split(' ');
            int aux = 0;
            foreach (var word in words)
            {
                aux += word.Length;
                var textToUpdate = aux <= maxCharacterInHorizontalText1 ? horizontalText1 : horizontalText2;
                textToUpdate.text = textToUpdate.text + word + " ";
            }
        }
    }

    public override void FirstFrameSetup()
    {
        if (!firstFrame)
            return;

        base.FirstFrameSetup();

        // The close button shows only when the first button is hidden, meaning there are no
        // actions; otherwise the first button gets the initial focus.
        closeButton.gameObject.SetActive(!buttons[0].gameObject.activeInHierarchy);
        EventSystem.current.SetSelectedGameObject(
            buttons[0].gameObject.activeInHierarchy ? buttons[0].gameObject : closeButton.gameObject);

        // Seeding lastSelected keeps the initial focus from playing the highlight sound.
        lastSelected = EventSystem.current.currentSelectedGameObject;
    }

    protected override void LateUpdate()
    {
        if (firstFrame)
            FirstFrameSetup();

        if (EventSystem.current.currentSelectedGameObject != null
            && lastSelected != EventSystem.current.currentSelectedGameObject)
        {
            // Plays only when the selection moves to a different, non-null object.
            RuntimeManager.PlayOneShot(OnHighlightSFX);
            lastSelected = EventSystem.current.currentSelectedGameObject;
        }
    }

    protected override void OpenAnimation() =>
        ScaleFromCenter(this.transform as RectTransform, true);

    protected override void CloseAnimation() =>
        ScaleFromCenter(this.transform as RectTransform, false);
}
