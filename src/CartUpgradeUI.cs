/*
 * Runs the cart upgrade window. OpenUI caches the upgrade buttons, refreshes each one and shows
 * the first one's details, and SetUI rebuilds the name, artwork, description and cost grid
 * whenever a button is selected. A hold, from the pointer through CartUpgradeButton or from other
 * input through MainInteraction, starts the button's fill. Meanwhile this window shakes and a
 * looping FMOD sound ramps over the same duration. When a fill finishes, BuildSelected spawns an
 * effect, removes the items and coins, and InstallUpgrade records the button's name and raises
 * OnCartUpdated.
 */
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CartUpgradeUI : SimpleUIWindow
{
    [SerializeField]
    private TextMeshProUGUI title;
    [SerializeField]
    private TextMeshProUGUI description;

    [SerializeField]
    private Image cartRightImage;
    [SerializeField]
    private Transform skillsParent;
    [SerializeField]
    private Transform itemCostGrid;

    [SerializeField]
    private TextMeshProUGUI cartName;
    [SerializeField]
    private TextMeshProUGUI alreadyBuilt;

    [SerializeField]
    private GameObject itemNeededPrefab;

    [Space, SerializeField]
    private GameObject confirmExplosionVFX;

    private Vector2 startingAnchoredPos;
    private CartUpgradeButton[] skillButtons;
    private GameObject lastSelectedButton;

    public delegate void CartUpdate();
    public static event CartUpdate OnCartUpdated;

    [Header("SFX")]
    [SerializeField]
    private FMODUnity.EventReference OnFillingUpSFX;
    [SerializeField]
    private FMODUnity.EventReference OnFilledSFX;

    [SerializeField]
    private FMODUnity.EventReference OnHighlightSFX;
    [SerializeField]
    private FMODUnity.EventReference OnUnavailableSFX;
    private FMOD.Studio.EventInstance fillingLoopSFX;

    private Sequence fillingUpSFXSequence;

    /// <summary>
    /// Plays the highlight sound once each time selection moves to a different cart button.
    /// Selecting a non-cart object does not reset lastSelectedButton, so returning to the same
    /// button stays silent.
    /// </summary>
    protected override void LateUpdate()
    {
        if (EventSystem.current.currentSelectedGameObject != null &&
            lastSelectedButton != EventSystem.current.currentSelectedGameObject &&
            EventSystem.current.currentSelectedGameObject.GetComponent<CartUpgradeButton>() != null)
        {
            lastSelectedButton = EventSystem.current.currentSelectedGameObject;

            //Play highlight SFX
            if (!OnHighlightSFX.IsNull)
                FMODUnity.RuntimeManager.PlayOneShot(OnHighlightSFX);
        }
    }

    public override void OpenUI()
    {
        // Buttons are cached on first open, so buttons added under skillsParent later are never
        // picked up. The window is still inactive here, so inactive ones are included.
        if (skillButtons == null)
            skillButtons = skillsParent.GetComponentsInChildren<CartUpgradeButton>(true);

        //Save the opening position and adjust it
        startingAnchoredPos = (transform as RectTransform).anchoredPosition;

        foreach (CartUpgradeButton button in skillButtons)
        {
            button.SetButton();
        }

        title.text = DialogueManager.GetLocalizedText("Cart_Upgrade_UI_Title");
        // Assumes at least one button under skillsParent, since the details panel opens on the
        // first.
        SetUI(skillButtons[0]);

        base.OpenUI();
    }

    public override void MainInteraction(bool start)
    {
        // start is true on press and false on release; nothing happens unless the selected object
        // is an unbuilt cart button.
        if (EventSystem.current.currentSelectedGameObject == null)
            return;
        
        CartUpgradeButton button = EventSystem.current.currentSelectedGameObject.GetComponent<CartUpgradeButton>();

        if (button == null || button.Built)
            return;

        if (!button.CanBuild)
        {
            // The refusal sound plays on press only, so releasing does not repeat it.
            if (start && !OnUnavailableSFX.IsNull)
                FMODUnity.RuntimeManager.PlayOneShot(OnUnavailableSFX);
            return;
        }

        button.AnimateUpgrade(start);
    }

    public void SetUI(CartUpgradeButton button)
    {
        // Destroy is deferred to the end of the frame, so the old slots remain briefly alongside
        // the new ones.
        ClearUI();

        itemCostGrid.gameObject.SetActive(!button.Built);
        cartRightImage.sprite = button.LinkedUpgrade.artwork;
        cartRightImage.color = button.Built ? new Color(1, 1, 1, 1) : new Color(0, 0, 0, 0.5f);

        cartName.text = DialogueManager.GetLocalizedText(button.LinkedUpgrade.name + "_Name");

        alreadyBuilt.text = DialogueManager.GetLocalizedText("Already_Built_Text");
        alreadyBuilt.gameObject.SetActive(button.Built);

        if (!button.Built)
            SetItemsGrid(button.LinkedUpgrade.upgradeCost);

        description.text = DialogueManager.GetLocalizedText(button.LinkedUpgrade.name + "_Upgrade");
    }

    private void SetItemsGrid(MaterialCost cost)
    {
        // A coin slot only appears for a positive coin cost. Item entries that are null, have no
        // item or need zero are skipped.
        if (cost.coinAmount > 0)
        {
            GameObject item = Instantiate(itemNeededPrefab, itemCostGrid);
            int countHost = GameManager.Instance.PlayerInventory.CoinAmount;
            item.GetComponent<ItemNeededSlot>().SetSlot(countHost, cost.coinAmount);
        }

        foreach (ItemQuantityCombo combo in cost.itemsRequired)
        {
            if (combo == null || combo.item == null || combo.quantity == 0)
                continue;

            GameObject item = Instantiate(itemNeededPrefab, itemCostGrid);
            int countHost = GameManager.Instance.PlayerInventory.CheckInventoryForItem(combo.item);
            item.GetComponent<ItemNeededSlot>().SetSlot(countHost, combo);
        }
    }

    protected override void OpenAnimation()
    {
        VerticalSlideDown(transform as RectTransform, true);
    }

    protected override void CloseAnimation()
    {
        VerticalSlideUp(transform as RectTransform, false);
    }

    public override void FirstFrameSetup()
    {
        base.FirstFrameSetup();

        // Gives the first button focus, so controller and keyboard input start on it.
        EventSystem.current.SetSelectedGameObject(skillButtons[0].gameObject);
    }

    protected void ClearUI()
    {
        foreach (Transform slot in itemCostGrid)
        {
            Destroy(slot.gameObject);
        }
    }

    public virtual void PlayLoopingSFX(bool filling, float time)
    {
        //Exit if there is no sound
        if (OnFillingUpSFX.IsNull)
            return;

        //Start the SFX loop if it's not already playing
        if (!fillingLoopSFX.isValid())
        {
            fillingLoopSFX = FMODUnity.RuntimeManager.CreateInstance(OnFillingUpSFX);
            fillingLoopSFX.start();
        }

        //Get the current parameter value
        float realFillingValue;
        // Reading the current value lets the ramp start where the sound is now, so a half-filled
        // bar that is released drains from that value.
        fillingLoopSFX.getParameterByName("FillUpDown", out realFillingValue);

        //Smooth "parameter" transitions
        fillingUpSFXSequence?.Kill();

        fillingUpSFXSequence = DOTween.Sequence();
        // The getter returns the value captured at this call, and DOTween uses it as the start
        // point. The parameter then ramps to 1 or 0 over the given time.
        fillingUpSFXSequence.Append(DOTween.To(() => realFillingValue, x => fillingLoopSFX.setParameterByName("FillUpDown", x), (filling ? 1 : 0), time).SetEase(Ease.Linear)).
            OnComplete(() =>
            {
                //Play the "silly" part of the SFX if finished filling up the bar
                if (filling)
                {
                    // On a full fill, the loop is cut immediately and the finished one-shot plays
                    // in its place.
                    StopLoopingSFX(false);
                    FMODUnity.RuntimeManager.PlayOneShot(OnFilledSFX);
                }

                //Stop shaking after finishing
                shakeRectSequence?.Kill(true);
            });
    }

    protected virtual void StopLoopingSFX(bool allowFadeout)
    {
        if (!fillingLoopSFX.isValid())
            return;

        fillingLoopSFX.stop(allowFadeout ? FMOD.Studio.STOP_MODE.ALLOWFADEOUT : FMOD.Studio.STOP_MODE.IMMEDIATE);
        fillingLoopSFX.release();
    }

    private Sequence shakeRectSequence;

    public void ShakeUI(bool startShake)
    {
        //Stop shake anyway
        shakeRectSequence?.Kill(true);

        if (!startShake || !ImpulseOverride.allowImpulses)
            return;

        shakeRectSequence = DOTween.Sequence();

        RectTransform rect = transform as RectTransform;

        //Shake with position
        shakeRectSequence.Append(rect.DOShakeAnchorPos(100f, 2f, 4, 90, false, true)).
            //And then return to the start position
            OnComplete(() =>
            {
                (transform as RectTransform).anchoredPosition = startingAnchoredPos;
            });
    }

    public void BuildSelected(CartUpgradeButton button)
    {
        // Stops the shake and restores the window position before the effect is placed.
        ShakeUI(false);

        GameObject obj = Instantiate(confirmExplosionVFX, button.transform.parent);
        obj.GetComponent<UIConfirmExplosion>().CloseOnDestroy = true;

        // The effect shares the button's parent, so their anchored positions use the same space.
        // It is placed half the button's height above the button, so an 80-high button at (0, 100)
        // gives (0, 140).
        RectTransform buttonRect = (button.transform as RectTransform);
        (obj.transform as RectTransform).anchoredPosition =
            new Vector2(buttonRect.anchoredPosition.x, buttonRect.anchoredPosition.y + buttonRect.sizeDelta.y / 2);

        //Remove quantities from inventory
        foreach (ItemQuantityCombo combo in button.LinkedUpgrade.upgradeCost.itemsRequired)
        {
            // Items are removed before coins, using the same cost list that CanBuild checked when
            // the hold began.
            GameManager.Instance.PlayerInventory.RemoveItemFromPlayerInventory(combo.item, combo.quantity, false);
        }

        //Remove coins
        GameManager.Instance.PlayerInventory.ChangeCoinAmount(-button.LinkedUpgrade.upgradeCost.coinAmount, true, true);

        //Set Upgrade
        InstallUpgrade(button);
    }

    /// <summary>
    /// Being static, it records an upgrade without BuildSelected's cost deduction. The Contains
    /// check keeps a name from being appended twice.
    /// </summary>
    public static void InstallUpgrade(CartUpgradeButton button)
    {
        if (PlayerPawn.CartUpgrades.Contains(button.name))
            return;

        PlayerPawn.CartUpgrades += ";" + button.name;
        OnCartUpdated?.Invoke();

        bool allUnlocked = true;

        // The achievement fires only when PlayerPawn.CheckCart passes for every id from 1 to 6.
        for (int i = 1; i <= 6; i++)
        {
            if (PlayerPawn.CheckCart(i.ToString()))
                continue;

            allUnlocked = false;
            break;
        }

        if (allUnlocked)
            GameManager.Instance.TriggerAchievement("ACH_UPGRADE_CART");
    }
}
