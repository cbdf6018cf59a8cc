/*
 * A modal window for picking a quantity between one and a maximum. ShowWindow fills in the prompt,
 * image and unit price, remembers the UI object that had focus, wires the confirm button to the
 * caller's event, and opens the window. ChangeQuantity starts a repeating coroutine that steps the
 * quantity at an accelerating rate until it is called with zero. The quantity wraps around at both
 * ends, and the total price follows it. CloseUI removes the confirm listeners and restores the
 * earlier focus, and ShakeWindow blocks closing until its shake tween completes.
 */
using DG.Tweening;
using FMODUnity;
using PixelCrushers.DialogueSystem;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SelectorSimpleQuantity : SimpleUIWindow
{
    [SerializeField] private EventReference OnHighlightSFX;
    [SerializeField] private EventReference OnQuantityChangedSFX;
    [Space]
    [SerializeField] private float shakeDuration = 1f;
    [SerializeField] private float shakeStrength = 7f;

    [Header("Quantity Selection")]
    [SerializeField] private TextMeshProUGUI mainText;
    [SerializeField] private Image mainImage;
    [Space]
    [SerializeField] protected TextMeshProUGUI quantityText;
    [SerializeField] private GameObject quantitySelector;
    [SerializeField] private Image leftArrow;
    [SerializeField] private Image rightArrow;
    [Space]
    [SerializeField] private Button confirmButton;
    [SerializeField] private TextMeshProUGUI confirmText;
    [SerializeField] private TextMeshProUGUI cancelText;

    public int CurrentQuantity => currentQuantity;
    protected int currentQuantity;
    protected int maxQuantity;
    /// <summary>
    /// Total price for the current quantity, always priceForOne times currentQuantity.
    /// </summary>
    protected int currentPrice;
    protected int priceForOne;
    /// <summary>
    /// The UI object that had focus before ShowWindow, restored by CloseUI.
    /// </summary>
    protected GameObject lastSelectedGameObject;
    /// <summary>
    /// The last selection seen in LateUpdate, so the highlight sound plays once per selection
    /// change rather than every frame.
    /// </summary>
    protected GameObject lastButtonSelected;
    /// <summary>
    /// Set while ShakeWindow's tween runs; CloseUI does nothing while it is true.
    /// </summary>
    private bool cancelClose = false;
    /// <summary>
    /// True from opening until confirm is pressed, so the close sound plays only when the window
    /// closes some other way.
    /// </summary>
    private bool cancellingButton = false;

    private Coroutine quantityChangeCoroutine;

    #region Opening/Closing Methods

    public override void OpenUI()
    {
        base.OpenUI();
        // Both flags are reset on every opening, so a shake or confirm from an earlier use does
        // not carry over.
        cancelClose = false;
        cancellingButton = true;
        confirmText.text = DialogueManager.GetLocalizedText("Confirm_Text");
        cancelText.text = DialogueManager.GetLocalizedText("Cancel_Text");
        // Registers this window as the active quantity selector.
        UIManager.Instance.CurrentQuantitySelector = this;
        UpdateUI();
    }

    public override void FirstFrameSetup()
    {
        base.FirstFrameSetup();
        // Focuses the quantity row, which makes LateUpdate draw the arrows at full opacity.
        EventSystem.current.SetSelectedGameObject(quantitySelector);
        UIManager.Instance.State = UIManager.UIState.SELECTINGQUANTITY;
    }

    public override void CloseUI()
    {
        // Closing is refused while a shake runs and during the first frame after opening.
        if (cancelClose) return;
        if (firstFrame) return;

        if(GameManager.Instance.DebugMode) Debug.Log("closing " + firstFrame);
        animationSequence?.Kill();
        EventSystem.current.SetSelectedGameObject(null);
        CloseAnimation();
        Closing = true;

        if (cancellingButton)
            if (!OnCloseSFX.IsNull) RuntimeManager.PlayOneShot(OnCloseSFX);

        // Listeners are removed on close; without this, each ShowWindow would stack another
        // confirm callback.
        confirmButton.onClick.RemoveAllListeners();

        if (lastSelectedGameObject != null)
            EventSystem.current.SetSelectedGameObject(lastSelectedGameObject);
    }

    #endregion

    protected override void LateUpdate()
    {
        base.LateUpdate();
        // The arrows are drawn at half opacity whenever the quantity row is not the focused
        // object.
        bool visible = EventSystem.current.currentSelectedGameObject == quantitySelector;
        leftArrow.color = new Color(1, 1, 1, visible ? 1 : 0.5f);
        rightArrow.color = new Color(1, 1, 1, visible ? 1 : 0.5f);

        if (EventSystem.current.currentSelectedGameObject != null && lastButtonSelected != EventSystem.current.currentSelectedGameObject)
        {
            lastButtonSelected = EventSystem.current.currentSelectedGameObject;
            RuntimeManager.PlayOneShot(OnHighlightSFX);
        }
    }

    #region Window Related Methods

    /// <summary>
    /// Displays the window with the information given and resets the selected quantity to one
    /// </summary>
    /// <param name="prompt"></param>
    /// <param name="maxQuantityAllowed"></param>
    /// <param name="onValidateEvent"></param>
    /// <param name="modifiedPrice"></param>
    public void ShowWindow(string prompt, int maxQuantityAllowed, int modifiedPrice = 1, UnityEvent onValidateEvent = null, Sprite image = null)
    {
        mainText.text = prompt;
        if(mainImage != null)
            mainImage.sprite = image == null ? GameManager.Instance.PlayerInventory.CoinSprite : image;

        currentQuantity = 1;
        maxQuantity = maxQuantityAllowed;
        priceForOne = currentPrice = modifiedPrice;

        // The remembered focus is only overwritten when something is focused, so otherwise the
        // previous value stays.
        if (EventSystem.current.currentSelectedGameObject != null)
            lastSelectedGameObject = EventSystem.current.currentSelectedGameObject;
        // Confirm invokes the caller's event first, then marks the close as not cancelled before
        // closing.
        confirmButton.onClick.AddListener(() =>
        {
            onValidateEvent?.Invoke();
            cancellingButton = false;
            CloseUI();
        });

        // Moving to the last sibling draws the window above its siblings.
        transform.SetAsLastSibling();
        OpenUI();
    }

    public void ChangeQuantity(int sign)
    {
        // When an arrow or nothing is focused, focus moves to the quantity row so that the input
        // still applies.
        if (EventSystem.current.currentSelectedGameObject == leftArrow.gameObject || EventSystem.current.currentSelectedGameObject == rightArrow.gameObject || EventSystem.current.currentSelectedGameObject == null)
            EventSystem.current.SetSelectedGameObject(quantitySelector);

        // Any other focused object, such as the confirm button, ignores quantity input.
        if (EventSystem.current.currentSelectedGameObject != quantitySelector)
            return;

        if (sign == 0 && quantityChangeCoroutine != null)
        {
            StopCoroutine(quantityChangeCoroutine);
            quantityChangeCoroutine = null;
        }
        else if (sign != 0)
        {
            // A running repeat is stopped first, so only one coroutine changes the quantity at a
            // time.
            if (quantityChangeCoroutine != null)
            {
                StopCoroutine(quantityChangeCoroutine);
                quantityChangeCoroutine = null;
            }
            quantityChangeCoroutine = StartCoroutine(ChangeOverTime(sign));
        }
    }

    private IEnumerator ChangeOverTime(int sign)
    {
        // The first step happens at once. Later steps follow after 0.5, 0.4, 0.3, 0.2 and 0.1
        // seconds, and the delay then clamps to 0.05 seconds.
        var timeUntilNextChange = 0.5f;

        for (; ; )
        {
            ModifyQuantityByOne(sign);
            yield return new WaitForSeconds(timeUntilNextChange);
            timeUntilNextChange = Mathf.Clamp(timeUntilNextChange - 0.1f, 0.05f, 1f);
        }
    }

    public void ModifyQuantityByOne(int sign)
    {
        currentQuantity += sign;
        // Wraps around: with a maximum of 5, stepping down from 1 gives 5 and stepping up from 5
        // gives 1.
        if (currentQuantity <= 0)
            currentQuantity = maxQuantity;
        else if (currentQuantity > maxQuantity)
            currentQuantity = 1;

        // For example, a unit price of 12 and a quantity of 3 give a total of 36.
        currentPrice = priceForOne * currentQuantity;

        if (!OnQuantityChangedSFX.IsNull) RuntimeManager.PlayOneShot(OnQuantityChangedSFX);
        UpdateUI();
    }

    protected virtual void UpdateUI()
    {
        // The base writes the total price, not the quantity, into quantityText.
        quantityText.text = currentPrice.ToString() + "";
    }

    public void ShakeWindow()
    {
        cancelClose = true;

        // Shake with vibrato 10, randomness 90, no snapping and fade-out; closing is allowed again
        // only when the tween completes.
        transform.DOShakePosition(shakeDuration, shakeStrength, 10, 90, false, true).OnComplete(() =>
        {
            cancelClose = false;
        });
    }

    #endregion
}
