/*
 * Base window for crafting stations: subclasses supply item selection, crafting and yield through
 * the virtual hooks, while this class handles opening, closing, input and payout. OpenUI records
 * the forge level and minigame and activates the object, OnEnable registers it as the current
 * window and active station, and the opening tween's completion runs FirstFrameSetup. Input
 * arrives through MainInteraction and SecondInteraction, where a quick press acts on one item and
 * a 0.75-second hold acts on a whole stack or on all items. Starting or skipping first calls
 * CheckCanStartCrafting, which fills targetItemsToCraft, and FinishSkip and PostMinigameCrafting
 * later pay out from that list. Closing tweens the panel shut and deactivates it, and OnDisable
 * then clears the active-station slot.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.InputSystem;
using FMODUnity;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;

public partial class CraftingStationUI : MonoBehaviour, IUIWindow {
    #region Variables

    #region Settings
    [Header("Crafting Station")]

    [SerializeField] protected bool showHelpButton = true;

    /// <summary>
    /// Forge-level thresholds; the skip button is shown, and reachable from the start button by
    /// navigating down, only at levelToSkip (3) or above.
    /// </summary>
    protected readonly int levelToBulk = 2;
    protected readonly int levelToSkip = 3;

    /// <summary>
    /// Open/close scale tween; ScaleFromCenter kills it before building a new one, so an opening
    /// and a closing animation never run at once on the panel.
    /// </summary>
    protected Sequence animationSequence;

    /// <summary>
    /// Minigame passed to OpenUI; may be null, in which case the energy cost falls back to 1.
    /// </summary>
    protected Minigame minigame;

    protected int currentForgeLevel;
    #endregion

    #region Sound Settings
    [Header("Sound Settings")]

    [SerializeField] private EventReference onOpenSFX;
    [SerializeField] private EventReference onCloseSFX;
    #endregion

    #region Reference
    [SerializeField] protected Tutorial tutorialToShow;

    [SerializeField] protected int slotSize;

    #region Buttons
    [SerializeField] protected CanvasGroup craftButtons;

    /// <summary>
    /// Resolves the object the EventSystem must have selected for a press to count as starting a
    /// craft: craftButtons itself when it carries a Button, otherwise its first child.
    /// </summary>
    public GameObject StartCraftingButton {
        get {
            if (craftButtons.GetComponent<Button>() == null) {
                return craftButtons.transform.GetChild(0).gameObject;
            }
            return craftButtons.gameObject;
        }
    }
    #endregion
    #endregion

    #region Text
    [SerializeField] protected TextMeshProUGUI craftButtonText;
    [SerializeField] protected TextMeshProUGUI skipButtonText;

    [Space]
    #region Energy
    [SerializeField] protected TextMeshProUGUI energyPreviewText;
    [SerializeField] protected TextMeshProUGUI skipEnergyPreviewText;
    #endregion

    #region Buttons
    [SerializeField] protected Button startButton;
    [SerializeField] protected Button skipButton;
    #endregion
    #endregion

    #region Item
    [Space]
    [SerializeField] protected ItemObject itemSelected;

    /// <summary>
    /// Cleared by OpenUI and set by FirstFrameSetup once the opening tween completes;
    /// CheckForTutorial only acts while it is false.
    /// </summary>
    protected bool performedSetup;

    /// <summary>
    /// Set when the 0.75-second hold coroutines fire, so the release that follows does not also run
    /// the single-item tap action.
    /// </summary>
    protected bool hasPerformedFirstHold;
    protected bool hasPerformedSecondHold;
    #endregion

    /// <summary>
    /// Yield of one craft at result 1, filled by HasSpaceInInventory during CheckCanStartCrafting
    /// and read back by FinishSkip and PostMinigameCrafting; OpenUI resets it to an empty list.
    /// </summary>
    protected List<ItemObject> targetItemsToCraft;

    protected Coroutine firstHoldInteraction;
    protected Coroutine secondHoldInteraction;

    /// <summary>
    /// Object selected when the main press began; a release counts as a tap only if the selection
    /// is still this same object.
    /// </summary>
    protected GameObject selectableOnStart;

    #region Tutorial State
    /// <summary>
    /// True outside the editor until the first-item quest has succeeded; in the editor it is always
    /// false.
    /// </summary>
    protected bool inTutorial;
    #endregion

    #region Other
    /// <summary>
    /// Guards PressedCraftingButton against a second press; cleared in OnEnable, so it resets each
    /// time the window opens.
    /// </summary>
    protected bool pressedCraftingButton;
    #endregion
    #endregion

    #region Open and Close UI
    /// <summary>
    /// Refuses to open while any station is registered as active, including one still playing its
    /// closing tween, because that slot is only cleared in OnDisable once the closing tween
    /// deactivates the object.
    /// </summary>
    public virtual void OpenUI(int forgeLevel, Minigame m = null) {
        if (UIManager.Instance.CraftingUI.ActiveStationUI != null) {
            return;
        }

        UIManager.Instance.CraftingUI.EnableBlackBackground(true);

        minigame = m;

        currentForgeLevel = forgeLevel;

        if(skipButton != null) {
            skipButton.gameObject.SetActive(forgeLevel >= levelToSkip);
        }

        targetItemsToCraft = new List<ItemObject>();

        // When the player's last interaction target is tagged as a minigame, that minigame is
        // handed the player's transform as its position.
        if (PlayerController.Instance.lastTargetInteracted.tag.Contains("Minigame")) {
            PlayerController.Instance.lastTargetInteracted.GetComponent<Minigame>().SetPlayerPosition(PlayerController.Instance.transform);
        }

        if(showHelpButton) UIManager.Instance.ShowHelpButton(true);


        UIManager.Instance.State = UIManager.UIState.UI;
        // Activating the object runs OnEnable, which registers this window as current and as the
        // active station.
        gameObject.SetActive(true);

        UIManager.Instance.ToggleOnScreenUI(false);

        // The opening tween ends by calling FirstFrameSetup; performedSetup is cleared just below
        // and only becomes true at that point.
        ScaleFromCenter(transform as RectTransform, true);

        RuntimeManager.PlayOneShot(onOpenSFX);

        performedSetup = false;
    }

    /// <summary>
    /// The start button navigates only downward, to the skip button, and only when forge level
    /// enables the skip button; otherwise down leads nowhere.
    /// </summary>
    protected virtual void SetCraftingButtonNavigation() {
        Navigation startButtonNavigation = new Navigation() {
            mode = Navigation.Mode.Explicit,
            selectOnDown = currentForgeLevel >= levelToSkip ? skipButton : null
        };

        startButton.navigation = startButtonNavigation;
    }

    /// <summary>
    /// The HUD comes back unless a minigame is running whose HUD visibility is not Visible.
    /// </summary>
    public virtual void CloseUI() {
        UIManager.Instance.ToggleOnScreenUI(PlayerController.Instance.MinigameController.CurrentMinigame == null || PlayerController.Instance.MinigameController.CurrentMinigame.hudVisibility == HUDManager.Visibility.Visible);
        UIManager.Instance.CraftingUI.EnableBlackBackground(false);
        ScaleFromCenter(transform as RectTransform, false);

        UIManager.Instance.ShowHelpButton(false);

        // No close sound while a minigame is running or after a skip; SkipMinigame sets the skip
        // flag before calling CloseUI, so a skip closes silently.
        if (PlayerController.Instance.MinigameController.CurrentMinigame == null && !PlayerController.Instance.MinigameController.hasSkippedCurrentMinigame) {
            RuntimeManager.PlayOneShot(onCloseSFX);
        }

        // The UI state is reset only when no other window has taken over CurrentWindow in the
        // meantime.
        if (UIManager.Instance.CurrentWindow == null || UIManager.Instance.CurrentWindow == this) {
            UIManager.Instance.CurrentWindow = null;
            UIManager.Instance.State = UIManager.UIState.NONE;
        }
    }

    /// <summary>
    /// Opening goes from scale 0 to 1.2 in 0.2 s, then to 1 in 0.05 s; closing goes from 1 to 1.2
    /// in 0.05 s, then to 0 in 0.2 s, so both take 0.25 s in total.
    /// </summary>
    protected void ScaleFromCenter(RectTransform panel, bool openingAnimation) {
        animationSequence?.Kill();

        animationSequence = DOTween.Sequence();

        panel.localScale = openingAnimation ? Vector3.zero : Vector3.one;
        float finalScale = openingAnimation ? 1 : 0;
        float popScale = 1.2f;

        animationSequence
            .Append(panel.DOScale(popScale, openingAnimation ? 0.2f : 0.05f))
            .Append(panel.DOScale(finalScale, openingAnimation ? 0.05f : 0.2f));
        // Pins the exact final scale, then either runs first-frame setup or deactivates the
        // object, which triggers OnDisable.
        animationSequence.OnComplete(() => {
            panel.localScale = new Vector3(finalScale, finalScale, finalScale);

            if (openingAnimation) FirstFrameSetup();
            else gameObject.SetActive(false);
        });

        // Runs independently of Time.timeScale, so the window still animates while the game is
        // paused.
        animationSequence.SetUpdate(true);
    }

    /// <summary>
    /// Each activation resets the selection and the double-press guard, dims and disables the craft
    /// buttons until UpdateSelection enables them, and localizes the button texts.
    /// </summary>
    public virtual void OnEnable() {
        itemSelected = null;
        pressedCraftingButton = false;

        inTutorial = !Application.isEditor && !(PixelCrushers.QuestMachine.QuestMachine.GetQuestState("MakingYourFirstItem") == PixelCrushers.QuestMachine.QuestState.Successful);

        UIManager.Instance.CurrentWindow = this;
        UIManager.Instance.CraftingUI.ActiveStationUI = this;

        craftButtons.alpha = 0.5f;
        craftButtons.interactable = false;

        // Falls back to the text under StartCraftingButton when no label is assigned;
        // LocalizeCraftingUI below writes into it.
        if(craftButtonText == null) {
            craftButtonText = StartCraftingButton.GetComponentInChildren<TextMeshProUGUI>();
        }

        LocalizeCraftingUI(gameObject.name);

        // Clears any leftover skip flag so the close-sound rule in CloseUI starts fresh for this
        // opening.
        PlayerController.Instance.MinigameController.hasSkippedCurrentMinigame = false;


        // Hides a help window child left active from an earlier opening; inactive children are
        // included in the search.
        HelpWindow uiObject = GetComponentInChildren<HelpWindow>(true);
        if (uiObject != null)
            if(uiObject.gameObject.activeInHierarchy) uiObject.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only clears the slot if it still points at this instance, so a station closing late does not
    /// unregister a different one.
    /// </summary>
    public virtual void OnDisable() {
        if(UIManager.Instance.CraftingUI.ActiveStationUI == this)
            UIManager.Instance.CraftingUI.ActiveStationUI = null;
    }

    protected virtual void LateUpdate() { }

    public virtual bool PerformSetupAfterAnimation() {
        return true;
    }

    /// <summary>
    /// Runs once per opening, when the opening tween completes; CheckForTutorial runs before
    /// performedSetup is set because it only acts while setup is still pending.
    /// </summary>
    public virtual void FirstFrameSetup() {
        if (startButton != null) SetCraftingButtonNavigation();

        CheckForTutorial();

        performedSetup = true;
    }

    public GameObject GetGameObject() {
        return gameObject;
    }

    public bool InAnimation() {
        return false;
    }

    public virtual bool CanBeCanceled() {
        return true;
    }

    public virtual bool PerformedSetup() {
        return performedSetup;
    }
    #endregion

    #region Input Management
    /// <summary>
    /// A press on the start crafting button starts a craft at once. On any other selectable a press
    /// starts a 0.75-second hold timer: if it runs out, SelectItem takes the full stack; if the
    /// button is released first on the same selection, SelectItem takes a single item.
    /// </summary>
    public virtual void MainInteraction(bool start) {
        if (EventSystem.current.currentSelectedGameObject == null) {
            return;
        }

        if (EventSystem.current.currentSelectedGameObject == StartCraftingButton && start) {
            PressedCraftingButton();
            return;
        }

        if (start) {
            hasPerformedFirstHold = false;
            selectableOnStart = EventSystem.current.currentSelectedGameObject;
            if (firstHoldInteraction != null) StopCoroutine(firstHoldInteraction);
            firstHoldInteraction = StartCoroutine(FirstHoldInteraction());
        } else {
            if (!hasPerformedFirstHold) {
                if (firstHoldInteraction != null) StopCoroutine(firstHoldInteraction);
                if (selectableOnStart == EventSystem.current.currentSelectedGameObject) SelectItem(EventSystem.current.currentSelectedGameObject, false, true);
            }
        }
    }

    /// <summary>
    /// Removal counterpart of MainInteraction: a tap calls DeselectItem for one item, a 0.75-second
    /// hold calls DeselectAllItems.
    /// </summary>
    public virtual void SecondInteraction(bool start) {
        if (EventSystem.current.currentSelectedGameObject == null) {
            return;
        }

        if (start) {
            hasPerformedSecondHold = false;
            if (secondHoldInteraction != null) StopCoroutine(secondHoldInteraction);
            secondHoldInteraction = StartCoroutine(SecondHoldInteraction());
        } else {
            if (!hasPerformedSecondHold) {
                if (secondHoldInteraction != null) StopCoroutine(secondHoldInteraction);
                DeselectItem(false);
            }
        }
    }

    public void ThirdInteraction(bool start) {

    }

    /// <summary>
    /// WaitForSeconds uses scaled time, so this hold would not finish while Time.timeScale is zero.
    /// </summary>
    protected virtual IEnumerator FirstHoldInteraction() {
        yield return new WaitForSeconds(0.75f);
        hasPerformedFirstHold = true;
        SelectItem(EventSystem.current.currentSelectedGameObject, true, true);
    }

    protected virtual IEnumerator SecondHoldInteraction() {
        yield return new WaitForSeconds(0.75f);
        hasPerformedSecondHold = true;
        DeselectAllItems();
    }

    /// <summary>
    /// Default hooks do nothing and report buttons as not interactable; stations override them to
    /// manage their own item slots, and DeselectAllItems defaults to a full-stack DeselectItem.
    /// </summary>
    public virtual bool ButtonInteractability(ItemButton button) {return false;}

    public virtual void OnChangeTab(float direction, bool pressing) {}

    public virtual void SelectItem(GameObject highlighted, bool fullstack = false, bool goToGoButton = false) {}

    protected virtual void DeselectItem(bool fullStack = false) {}

    protected virtual void DeselectAllItems() {DeselectItem(true);}

    /// <summary>
    /// Toggles the craft buttons by CanStartCrafting and refreshes the energy preview; the cost is
    /// the minigame's expenditure rounded by Mathf.RoundToInt (2.5 gives 2 and 3.5 gives 4, since
    /// halves go to the even number), or 1 without a minigame.
    /// </summary>
    public virtual void UpdateSelection() {
        if (CanStartCrafting()) {
            craftButtons.alpha = 1f;
            craftButtons.interactable = true;

        } else {
            craftButtons.alpha = 0.5f;
            craftButtons.interactable = false;

            if (EventSystem.current.currentSelectedGameObject == craftButtons.gameObject) {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }

        int energyToSpend = Mathf.RoundToInt(minigame != null ? minigame.GetEnergyExpenditure() : 1);
        energyPreviewText.text = "" + energyToSpend;

        // The pop animation plays only when the cost changes; oldEnergyToSpend starts at 0, so the
        // first update with a non-zero cost animates.
        if(oldEnergyToSpend != energyToSpend) {
            AnimateEnergyText();
        }

        oldEnergyToSpend = energyToSpend;
    }

    protected virtual bool CanStartCrafting() { return true; }
    #endregion

    #region Crafting Behaviour
    /// <summary>
    /// The first press with an undiscovered tutorial closes the window and hands StartCrafting to
    /// the tutorial window as its callback; otherwise crafting starts at once. Further presses in
    /// the same opening are ignored.
    /// </summary>
    public void PressedCraftingButton() {
        if (pressedCraftingButton) return;
        pressedCraftingButton = true;
        
        if (tutorialToShow != null && !tutorialToShow.Discovered) {
            UnityEngine.Events.UnityEvent event1 = new UnityEngine.Events.UnityEvent();
            event1.AddListener(StartCrafting);

            TutorialManager.OpenTutorialWindow(tutorialToShow.name, event1);

            CloseUI();
        } else {
            StartCrafting();
        }
    }

    protected virtual void StartCrafting() { }

    /// <summary>
    /// Validates like a normal start, which also fills targetItemsToCraft, removes the ingredients,
    /// closes silently and lets the minigame play its skip animation; the payout happens later in
    /// FinishSkip.
    /// </summary>
    public virtual void SkipMinigame() {
        if (!CheckCanStartCrafting()) return;
        
        PlayerController.Instance.MinigameController.hasSkippedCurrentMinigame = true;

        WTIHButtonStartCrafting.PlayStartCraftingSFX();

        RemoveItems(); 


        CloseUI();

        //We turn this of while skipping
        minigame.PreviousInteractableStatus = minigame.InteractionButton.activeInHierarchy;
        minigame.MinigameInteractable.SetBorder(false);

        // The coroutine is started on the minigame, so it keeps running after this window
        // deactivates itself at the end of the closing tween.
        minigame.StartCoroutine(minigame.AnimateSkip(this));
    }

    public void GetStackCount() {
        
    }

    /// <summary>
    /// Payout for a skip: spends the same energy as a played round, then adds each target item at
    /// quality index 0 and records it in the daily recap unless this is a smelter station.
    /// </summary>
    public void FinishSkip() {
        GameManager.Instance.PlayerStats.SpendEnergy(minigame != null ? minigame.GetEnergyExpenditure() : 1);
        PlayerController.Instance.MinigameController.hasSkippedCurrentMinigame = false;

        foreach (var itemToCraft in targetItemsToCraft) {
            int notAdded = GameManager.Instance.PlayerInventory.AddItemToPlayerInventory(itemToCraft.itemSO, itemToCraft.stackQuantity, 0, -1, itemToCraft.enchanted, true);

            if (notAdded < itemToCraft.stackQuantity) {
                Debug.Log("No more space in inventory");
                return;
            }

            if (GetType() != typeof(SmelterStationUI)) {
                DailyRecap.AddRecapEntry(RecapCategory.RecapType.Crafted, itemToCraft.itemSO.artwork, notAdded);
            }
        }
        
        // Resets the UI state and sends the Crafted message carrying this object's name.
        UIManager.Instance.State = UIManager.UIState.NONE;

        PixelCrushers.MessageSystem.SendMessage(this, "Crafted", name);
    }

    /// <summary>The items one craft yields at the given minigame result; null when the station adds none.</summary>
    protected virtual List<ItemObject> GetCraftedItem(int result) => null;

    /// <summary>
    /// Fills targetItemsToCraft with the yield at result 1 as a side effect; a station whose yield
    /// is null always passes, otherwise each item is checked for space on its own.
    /// </summary>
    private bool HasSpaceInInventory() {
        targetItemsToCraft = GetCraftedItem(1);

        if (targetItemsToCraft == null) {
            return true;
        }

        foreach (ItemObject itemToCraft in targetItemsToCraft) {
            if (!GameManager.Instance.PlayerInventory.CheckInventoryForSpace(itemToCraft.itemSO, itemToCraft.stackQuantity)) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Result 0 refunds the ingredients from GetUsedItems with their own quality, durability and
    /// enchantment and spends no energy; any other result spends energy and adds targetItemsToCraft
    /// at the quality PlayerStats.GetCraftedQuality gives for that result.
    /// </summary>
    public void PostMinigameCrafting(int result = 1) {
        if (result == 0) {
            List<ItemObject> itemsToReturn = GetUsedItems();

            foreach (ItemObject itemToReturn in itemsToReturn) {
                GameManager.Instance.PlayerInventory.AddItemToPlayerInventory(itemToReturn.itemSO, itemToReturn.stackQuantity, itemToReturn.qualityIndex, itemToReturn.durability, itemToReturn.enchanted, true);
            }
        } else {
            GameManager.Instance.PlayerStats.SpendEnergy(minigame != null ? minigame.GetEnergyExpenditure() : 1);

            foreach (ItemObject itemToCraft in targetItemsToCraft) {
                int notAdded = GameManager.Instance.PlayerInventory.AddItemToPlayerInventory(itemToCraft.itemSO, itemToCraft.stackQuantity, PlayerStats.GetCraftedQuality(result), -1, itemToCraft.enchanted, true);

                if (notAdded < itemToCraft.stackQuantity) {
                    Debug.Log("No more space in inventory");
                    return;
                }

                if (GetType() != typeof(SmelterStationUI)) {
                    DailyRecap.AddRecapEntry(RecapCategory.RecapType.Crafted, itemToCraft.itemSO.artwork, notAdded);
                }
            }
        }

        // Renown is 2 for result -1, otherwise 5 per result point: result 3 gives 15 and the
        // refund result 0 gives 0.
        int renownStars = result == -1 ? 2 : 5 * result;
        PixelCrushers.MessageSystem.SendMessage(this, "Increase Renown", "" + renownStars);
    }

    /// <summary>
    /// Default returns the single selected item as the whole ingredient list.
    /// </summary>
    protected virtual List<ItemObject> GetUsedItems() {
        List<ItemObject> listToReturn = new List<ItemObject>();

        listToReturn.Add(itemSelected);

        return listToReturn;
    }

    protected virtual void RemoveItems() { }

    #endregion

    #region Visual Management
    /// <summary>
    /// Looks up the craft label under a key built from the GameObject name, so an object named
    /// Anvil reads UI_Button_Anvil; renaming the object changes the key.
    /// </summary>
    protected virtual void LocalizeCraftingUI(string fieldName) {
        string localizationField = "UI_Button_" + fieldName;
        craftButtonText.text = DialogueManager.GetLocalizedText(localizationField);

        if(skipButtonText != null) {
            skipButtonText.text = DialogueManager.GetLocalizedText("UI_Button_Skip");
        }
    }

    Sequence energyPreviewTextAnimation;
    int oldEnergyToSpend;
    /// <summary>
    /// Restarts the pop on both energy labels: they jump to transparent at scale 1.2, then fade in
    /// and shrink to 1 together over 0.25 s, independent of timeScale. The skip label is optional.
    /// </summary>
    protected void AnimateEnergyText() {
        if (energyPreviewTextAnimation != null) {
            energyPreviewTextAnimation.Kill();
        }

        energyPreviewText.color = new Color(1, 1, 1, 0);
        energyPreviewText.transform.localScale = Vector3.one * 1.2f;

        energyPreviewTextAnimation = DOTween.Sequence();
        energyPreviewTextAnimation.SetUpdate(true);

        energyPreviewTextAnimation.Insert(0f, energyPreviewText.DOFade(1, 0.25f));
        energyPreviewTextAnimation.Insert(0f, energyPreviewText.transform.DOScale(1, 0.25f));

        if(skipEnergyPreviewText != null) {
            skipEnergyPreviewText.color = new Color(1, 1, 1, 0);
            skipEnergyPreviewText.transform.localScale = Vector3.one * 1.2f;

            energyPreviewTextAnimation.Insert(0f, skipEnergyPreviewText.DOFade(1, 0.25f));
            energyPreviewTextAnimation.Insert(0f, skipEnergyPreviewText.transform.DOScale(1, 0.25f));
        }
    }
    #endregion

    /// <summary>
    /// Gate for starting or skipping: fails when CanStartCrafting does, passes when the yield fits,
    /// and otherwise shows an inventory-full modal whose callback deselects all items, then returns
    /// false.
    /// </summary>
    protected bool CheckCanStartCrafting() {
        if (!CanStartCrafting()) return false;
        if (HasSpaceInInventory()) return true;

        UnityEngine.Events.UnityEvent event1 = new UnityEngine.Events.UnityEvent();
        event1.AddListener(DeselectAllItems);

        UIManager.Instance.ShowModalWindow(
            ModalWindow.Layout.Vertical,
            "",
            null,
            DialogueManager.GetLocalizedText("Inventory_Full_Text"),
            new UnityEngine.Events.UnityEvent[] { event1 },
            new string[0]
        );

        return false;
    }

    #region Tutorial
    /// <summary>
    /// Opens the help window and records the tutorial through SetTutorial only when tutorials are
    /// enabled, this station's tutorial is unseen and first-frame setup has not completed.
    /// </summary>
    protected bool CheckForTutorial() {
        if (TutorialManager.ShowTutorial && !SeenTutorial && !PerformedSetup()) {
            UIManager.Instance.ShowHelpWindow();
            SetTutorial();
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Base defaults report the tutorial as unseen and record nothing.
    /// </summary>
    protected virtual bool SeenTutorial { get { return false; } }
    protected virtual void SetTutorial() { }
    #endregion

    /// <summary>
    /// The parameterless interface entry does nothing; opening goes through OpenUI(int, Minigame).
    /// </summary>
    void IUIWindow.OpenUI() {
	}
}
