using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using TMPro;
using PixelCrushers.DialogueSystem;


[RequireComponent(typeof(Image))]
public class UITabButton : MonoBehaviour, ISelectHandler
{
	private UITabGroup tabGroup;
	private int tabIndex;
	private Sequence animationSequence;

	private TextMeshProUGUI text;

	[SerializeField] private FMODUnity.EventReference OnHighlightSFX;
	[SerializeField] private FMODUnity.EventReference OnSelectSFX;

	/// <summary>
	/// Sets up the button.
	/// </summary>
	private void OnEnable()
	{
		//If joystick disconnects, the UI gets rebuilt, so we re add the listener to force closing according to the current mode of the game (keyboard or gamepad).
		GetComponent<Button>().onClick.RemoveAllListeners();
		// The lambda passes no argument, so clicks always take the animated, non-init path.
		GetComponent<Button>().onClick.AddListener(() => Select());

		// Select calls OnEnable too when it runs first, so the handler is removed before it is added again.
		GeneralSettingsManager.OnChangedLanguage -= SetText;
		GeneralSettingsManager.OnChangedLanguage += SetText;
		SetText();


		// Runs on every enable, but the index lookup and Subscribe happen only once, so the group
		// never lists this button twice.
		if (tabGroup != null)
			return;

		// The sibling index must match the index of this tab's window under WindowsParent.
		tabIndex = transform.GetSiblingIndex();
		tabGroup = GetComponentInParent<UITabGroup>();
		tabGroup.Subscribe(this);
	}

	/// <summary>
	/// Unsubscribes itself from other events.
	/// </summary>
	private void OnDisable()
	{
		GeneralSettingsManager.OnChangedLanguage -= SetText;
	}

	/// <summary>
	/// Sets the text of the current button.
	/// </summary>
	private void SetText()
	{
		if (text == null)
			text = GetComponentInChildren<TextMeshProUGUI>();

		// Spaces in the object name become underscores to form the key, so renaming the object
		// changes which text is shown.
		text.text = DialogueManager.GetLocalizedText("Tab_" + name.Replace(" ", "_"));
	}
	#region Selection
	/// <summary>
	/// Selects this tab and sets the windows of the tabgroup according to this button.
	/// </summary>
	public void Select(bool init = false)
	{
		//This happens when track onenable didnt get call before other scripts call this function e. g. end of week
		if (tabGroup == null)
			OnEnable();

		// SelectedTab is assigned before ResetTabs so the group skips this button when it
		// deselects the others.
		tabGroup.SelectedTab = this;

		//If windows parent is valid, we prevent any errors.
		if (tabGroup.WindowsParent != null)
			tabGroup.WindowsParent.GetChild(tabIndex).gameObject.SetActive(true);

		// During init the scale is set straight to the selected size, with no tween and no select
		// sound.
		if (init)
			transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
		else
			SelectionAnimation(true);

		tabGroup.ResetTabs();

		// The sound plays only for user-driven selection once the current window has finished its
		// setup.
		if (!OnSelectSFX.IsNull && !init && UIManager.Instance.CurrentWindow != null && UIManager.Instance.CurrentWindow.PerformedSetup())
			FMODUnity.RuntimeManager.PlayOneShot(OnSelectSFX);
	}
	public void Deselect()
	{
		if (tabGroup.WindowsParent != null)
			tabGroup.WindowsParent.GetChild(tabIndex).gameObject.SetActive(false);
		SelectionAnimation(false);
	}
    #endregion

    /// <summary>
    /// Blows up or returns to tab own size.
    /// </summary>
    /// <param name="blowUp">If should blow up.</param>
    public void SelectionAnimation(bool blowUp)
	{
		animationSequence?.Kill();
		animationSequence = DOTween.Sequence();
		// Uses unscaled time, so the tab still animates while the game is paused.
		animationSequence.Append(transform.DOScale(blowUp ? 1.1f : 1f, 0.5f)).SetUpdate(true);
	}

	/// <summary>
	/// Plays the highlight sound when the event system selects this button.
	/// </summary>
    public void OnSelect(BaseEventData eventData)
    {
		// No null check on CurrentWindow here, unlike in Select.
		if (UIManager.Instance.CurrentWindow.PerformedSetup() && !OnHighlightSFX.IsNull)
			FMODUnity.RuntimeManager.PlayOneShot(OnHighlightSFX);
    }
}
