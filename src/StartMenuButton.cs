/*
 * Drives one start-menu button: it sets a localized label that updates when the language changes,
 * fades a selection image in and out, and plays sounds. Pointer hover selects the button, so mouse
 * and controller share one path. A button with a delete button shows it only while its slot, given
 * by its sibling index, holds a save and either of the two is selected.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using FMODUnity;
using UnityEngine.EventSystems;

public class StartMenuButton : MonoBehaviour, IPointerEnterHandler, ISelectHandler, IDeselectHandler
{
    [SerializeField] private Image selection;
    [SerializeField] private GameObject deleteButton;
    [SerializeField] private TextMeshProUGUI mainText, subtextText;
    public TextMeshProUGUI MainText => mainText;
    public TextMeshProUGUI SubtextText => subtextText;

    [SerializeField] private string localizeFieldName;
    [SerializeField] private bool addSiblingIndex;

    [Space]
    [SerializeField] private EventReference onHighlight, onSelect;
    public EventReference OnSelectSFX => onSelect;

    private Button button;
    private Sequence selectionSequence;

    public Button DeleteButton => deleteButton == null ? null : deleteButton.GetComponent<Button>();

    private void Awake()
    {
        button = GetComponent<Button>();
        // The click sound plays only after the splash screen has been shown.
        button.onClick.AddListener(() => {
            if(StartMenuManager.PlayedSplashScreen && !onSelect.IsNull)
                RuntimeManager.PlayOneShot(onSelect);
        });
    }

    private void OnEnable()
    {
        SetMainText();
        // Subscribed here and removed in OnDisable, so inactive buttons don't respond to language
        // changes.
        GeneralSettingsManager.OnChangedLanguage += SetMainText;
    }

    private void OnDisable()
    {
        GeneralSettingsManager.OnChangedLanguage -= SetMainText;
    }

    private void SetMainText()
    {
        if (!string.IsNullOrEmpty(localizeFieldName))
        {
            mainText.text = PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText(localizeFieldName);
            if (addSiblingIndex)
                mainText.text += " " + (transform.GetSiblingIndex() + 1);
        }
    }

    private void LateUpdate()
    {
        if (deleteButton != null)
        {
            // The save slot checked is the zero-based sibling index, one less than the number
            // shown on the label.
            bool shouldBeVisible = PixelCrushers.SaveSystem.HasSavedGameInSlot(transform.GetSiblingIndex());
            deleteButton.gameObject.SetActive(shouldBeVisible && (EventSystem.current.currentSelectedGameObject == deleteButton.gameObject || EventSystem.current.currentSelectedGameObject == this.gameObject));
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Hover selects the button, so the select and deselect handlers also run for mouse input.
        EventSystem.current.SetSelectedGameObject(this.gameObject);
    }
    public void OnDeselect(BaseEventData eventData)
    {
        AnimateSelection(false);
        // The highlight sound plays on deselect and is muted while the pause menu's settings
        // window is open.
        if (StartMenuManager.PlayedSplashScreen && !onHighlight.IsNull && !UIManager.Instance.PauseMenu.Settings.gameObject.activeInHierarchy)
            RuntimeManager.PlayOneShot(onHighlight);
    }
    public void OnSelect(BaseEventData eventData)
    {
        AnimateSelection(true);
    }

    private void AnimateSelection(bool show)
    {
        // Buttons without a selection image skip the animation.
        if (selection == null)
            return;

        // Kills the previous fade so quick selection changes don't leave the image half visible.
        selectionSequence?.Kill();
        selectionSequence = DOTween.Sequence();

        float alpha = show ? 1 : 0;
        selectionSequence.Insert(0, selection.DOFade(alpha, .05f));
    }
}
