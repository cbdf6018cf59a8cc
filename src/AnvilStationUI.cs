/*
 * Runs the anvil crafting screen: a five-slot carousel of discovered mold types, rows of design
 * buttons for the centred mold, the selected design's requirements and result, and an optional
 * bulk-quantity selector. OnEnable builds the mold list, restores the last carousel index and
 * fills the design rows. ChangePage animates the carousel, then a coroutine rebuilds the rows and
 * selects the first design one frame later. SelectItem and UpdateSelection set recipeSelected,
 * maxQuantity and hasItems, which CanStartCrafting checks. StartCrafting calls RemoveItems,
 * configures the minigame from the recipe and closes the UI; GetCraftedItem multiplies the result
 * by selectedQuantity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FMODUnity;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using EventReference = FMODUnity.EventReference;

public class AnvilStationUI : KnowledgeBasedStationUI
{
    #region FIELDS AND PROPERTIES

    /// <summary>
    /// Duration in seconds of every move, scale and fade tween in a ChangePage slide.
    /// </summary>
    [SerializeField] private float slideDuration = 0.1f;
    
    [Header("Extra SFX")]
    [SerializeField]
    private EventReference OnSelectDesignSFX;

    [SerializeField]
    private EventReference OnChangeQuantitySFX;

    /// <summary>
    /// Carousel index saved in OnDisable and restored in OnEnable; -1 means nothing to restore.
    /// </summary>
    private int                lastSelected = -1;
    /// <summary>
    /// Used to detect a second selection of the same design, and as the focus target when moving
    /// left from the start or skip button.
    /// </summary>
    private AnvilDesignButton  lastDesignButtonSelected;
    private AnvilDesign        recipeSelected;
    /// <summary>
    /// Set by UpdateSelection: false when any required stack, already multiplied by
    /// selectedQuantity, exceeds what the inventory holds.
    /// </summary>
    private bool               hasItems;

    [Header("Anvil Station")]
    [SerializeField]
    private TextMeshProUGUI moldName;

    /// <summary>
    /// Carousel slots, with slot 2 as the centre; SetMoldImages maps at most five slots and
    /// ChangePage treats slot 4 as the last.
    /// </summary>
    [SerializeField] private Image[] molds;

    /// <summary>
    /// Both arrays are indexed by the integer value of AnvilDesign.MoldType; a mold appears only
    /// once its item is Discovered.
    /// </summary>
    [SerializeField] private Sprite[] sortedMoldImages;
    [SerializeField] private Item[]   itemNeededForEachMolds;
    [SerializeField] private AnvilDesign tutorialDesign;

    private List<MoldInUI>  moldsInUI;
    /// <summary>
    /// Rest position and scale of each carousel slot, captured in OnEnable, so SetMoldImages can
    /// snap the slots back after a slide tween.
    /// </summary>
    private readonly List<Vector3>   moldPositions = new();
    private readonly List<Vector3>   moldScales     = new();

    [SerializeField] private GameObject   moldSelector;
    [SerializeField] private Image        leftArrow;
    [SerializeField] private Image        rightArrow;
    
    
    [Space]
    [SerializeField] private GameObject       designButtonPrefab;
    /// <summary>
    /// Row 1 holds designs whose name contains "1x1", row 2 those with "1x2", and row 0 holds the
    /// rest and the tutorial design.
    /// </summary>
    [SerializeField] private Transform[]      designLines;
    
    
    [Space]
    [SerializeField] private TextMeshProUGUI itemName;
    [SerializeField] private Image            itemImage;
    
    [SerializeField] private GameObject requiredItemPrefab;
    [SerializeField] private Transform  requirementView;
    private List<RequiredItemSlot>      requiredSlotsShown;

    
    [Space][SerializeField] private Button             quantitySelectorButton;
    [SerializeField] private TextMeshProUGUI     quantityText;
    [SerializeField] private Image               leftQuantityArrow;
    [SerializeField] private Image               rightQuantityArrow;

    private AnvilDesign.MoldType selectedMold;
    /// <summary>
    /// Index into moldsInUI of the centred mold.
    /// </summary>
    private int                  currentIndex;
    /// <summary>
    /// Kept between 1 and maxQuantity; maxQuantity comes from GetMaxQuantity for the current
    /// recipe.
    /// </summary>
    private int                  selectedQuantity;
    private int                  maxQuantity;

    
    /// <summary>
    /// Hold-to-repeat timing: each step's wait shrinks by timeDecreaseOverTime, with a floor of 0.1
    /// s. With 0.5 and 0.1, the waits are 0.5, 0.4, 0.3, 0.2, 0.1, 0.1 and so on.
    /// </summary>
    [SerializeField] private float  initialTimeBetweenIncrease;
    [SerializeField] private float  timeDecreaseOverTime;
    [SerializeField] private float  timeToMoveArrow;
    [SerializeField] private float  arrowXOffset;
    /// <summary>
    /// Rest positions of the quantity arrows, captured in FirstFrameSetup and restored when a press
    /// ends or the UI is disabled.
    /// </summary>
    private Vector3                 localLeftQuantityArrowPos;
    private Vector3                 localRightQuantityArrowPos;
    private Sequence                itemImageAnimationSequence;
    private Sequence                arrowMovement;
    private Sequence                arrowSelection;
    private Coroutine               quantityChangeCoroutine;
    private Coroutine               updateSelectionCoroutine;
    private GameObject              lastSelectedButton;
    private Sequence                moldSlide;

    #endregion

    #region UI MANAGEMENT

    public override void OnEnable()
    {
        //Always have one of the molds unlocked
        if (! itemNeededForEachMolds[0].Discovered)
        {
            itemNeededForEachMolds[0].Discovered = true;
        }

        // The bulk quantity selector only exists once the forge level reaches levelToBulk.
        quantitySelectorButton.gameObject.SetActive(currentForgeLevel >= levelToBulk);

        // Cleared so crafting cannot start until UpdateSelection recomputes availability for a
        // chosen design.
        hasItems = false;
        base.OnEnable();

        recipeSelected   = null;
        maxQuantity = selectedQuantity = 1;

        quantityText.text = "";

        // Captures each slot's rest transform before any slide tween can move it.
        foreach (Image img in molds)
        {
            moldPositions.Add(img.transform.localPosition);
            moldScales.Add(img.transform.localScale);
        }

        moldsInUI = new List<MoldInUI>();
        selectedMold = AnvilDesign.MoldType.NONE;

        //Show the existing molds in order
        foreach (AnvilDesign.MoldType type in Enum.GetValues(typeof(AnvilDesign.MoldType)))
        {
            // Enum values double as array indices, so iteration stops at the first type that has
            // no matching item entry.
            int typeIndex = (int) type;
            if (typeIndex >= itemNeededForEachMolds.Length)
                break;
            
            if (itemNeededForEachMolds[typeIndex].Discovered) moldsInUI.Add(new MoldInUI(type, sortedMoldImages[typeIndex]));
        }
        // Keeps the carousel order by enum value.
        moldsInUI = moldsInUI.OrderBy(m => m.type).ToList();

        // A saved index that the current mold count no longer covers falls back to the first mold.
        if (lastSelected >= moldsInUI.Count)
        {
            currentIndex = 0;
            lastSelected = -1;
        }
        
        if (lastSelected != -1)
        {
            selectedMold = moldsInUI[lastSelected].type;
            currentIndex = lastSelected;
        }
        // Stays NONE only when no mold is discovered.
        if (selectedMold == AnvilDesign.MoldType.NONE && moldsInUI.Count > 0)
        {
            selectedMold = moldsInUI[0].type;
        }

        // Switching is only meaningful with two or more molds.
        moldSelector.GetComponent<Button>().interactable = moldsInUI.Count > 1;
        
        // ShowRelevantDesigns depends on selectedMold and SetMoldImages on currentIndex, so both
        // must be set first.
        SetArrows();
        ShowRelevantDesigns();
        SetMoldImages();
    }
    
    protected override void SetCraftingButtonNavigation()
    {
        // Explicit navigation from the start button: down reaches skip and up reaches the quantity
        // selector, each only at its forge level; null blocks that direction.
        Navigation nav = new Navigation();
        nav.mode = Navigation.Mode.Explicit;
        nav.selectOnDown = currentForgeLevel >= levelToSkip ? skipButton : null;
        nav.selectOnUp = currentForgeLevel >= levelToBulk ? quantitySelectorButton : null;
        startButton.navigation = nav;
    }

    public override bool PerformSetupAfterAnimation()
    {
        return true;
    }

    public override void FirstFrameSetup()
    {
        // If row 0 has no button, the method returns before capturing the arrow rest positions and
        // before base.FirstFrameSetup runs.
        Button b = designLines[0].GetComponentInChildren<Button>();
        if (b == null) return;
        
        b.Select();

        localLeftQuantityArrowPos = leftQuantityArrow.rectTransform.localPosition;
        localRightQuantityArrowPos = rightQuantityArrow.rectTransform.localPosition;

        base.FirstFrameSetup();
    }

    protected override void LateUpdate()
    {
        // The mold arrows are fully opaque only while the mold selector has focus, and half
        // transparent otherwise.
        Color color = new Color(1,1,1, EventSystem.current.currentSelectedGameObject == moldSelector ? 1 : .5f);
        rightArrow.color = color;
        leftArrow.color =  color;

        // Reacts only to a change of focus, so the fade tweens are not restarted every frame; both
        // quantity arrows brighten when the quantity button gains focus.
        if (EventSystem.current.currentSelectedGameObject != lastSelectedButton)
        {
            lastSelectedButton = EventSystem.current.currentSelectedGameObject;
            ShowArrow(lastSelectedButton == quantitySelectorButton.gameObject, true, true);
        }
    }

    /// <summary>
    /// When show is false, both arrows fade to 0.5. Otherwise both light up, or only the side given
    /// by left; ShowArrow(true, false, false) leaves the left arrow at 0.5 and the right at 1. The
    /// previous sequence is killed so that two fades never compete.
    /// </summary>
    private void ShowArrow(bool show, bool both, bool left)
    {
        arrowSelection?.Kill();
        arrowSelection = DOTween.Sequence();
        
        arrowSelection.Insert(0, leftQuantityArrow.DOFade(show && (both || left) ? 1 : 0.5f, .15f));
        arrowSelection.Insert(0, rightQuantityArrow.DOFade(show && (both || !left) ? 1 : 0.5f, .15f));
    }
    public void ShowLeftArrow(bool show)
    {
        ShowArrow(show, false, true);
    }
    public void ShowRightArrow(bool show)
    {
        ShowArrow(show, false, false);
    }

    public override void OnDisable()
    {
        if (updateSelectionCoroutine != null)
            StopCoroutine(updateSelectionCoroutine);
        
        // Removes every design button; OnEnable recreates them.
        foreach (Transform t in designLines)
        {
            foreach(Transform child in t)
            {
                Destroy(child.gameObject);
            }
        }
        
        // Remembers the centred mold for the next OnEnable.
        lastSelected = currentIndex;

        itemImage.color = new Color(0, 0, 0, 0);

        //Kill arrow movement if crafting suddenly ended
        if (quantityChangeCoroutine != null)
            StopCoroutine(quantityChangeCoroutine);
        // Stops a hold that was still running when the UI closed, then snaps the arrows back to
        // their rest positions.
        if (arrowMovement != null && arrowMovement.IsPlaying())
            arrowMovement?.Kill();
        
        leftQuantityArrow.rectTransform.localPosition = localLeftQuantityArrowPos;
        rightQuantityArrow.rectTransform.localPosition = localRightQuantityArrowPos;
        
        base.OnDisable();
    }

    #endregion

    #region CRAFTING

    protected override bool CanStartCrafting()
    {
        //Not having a recipe selected or missing ingredients does not allow for crafting to start
        return recipeSelected != null && hasItems;
    }

    protected override void StartCrafting()
    {
        if (!CheckCanStartCrafting())
            return;

        // Ingredients are removed before the minigame is configured and started.
        WTIHButtonStartCrafting.PlayStartCraftingSFX();
        RemoveItems();
        
        PlayerController.Instance.MinigameController.hasSkippedCurrentMinigame = false;
        minigame.SetDifficulty(recipeSelected.difficulty);
        (minigame as AnvilMinigame).SetPatterns(recipeSelected.finalShapeSize, recipeSelected.modifier);
        minigame.PrepareForStart();
        
        // CloseUI is called only while the station is still active in the hierarchy.
        if (gameObject.activeInHierarchy)
            CloseUI();
    }

    private void UpdateQuantityUI()
    {
        // Shows the total output, selectedQuantity times the result quantity, and stays blank for
        // 1. With 3 crafts of a recipe giving 2, it shows "6".
        quantityText.text = (selectedQuantity * recipeSelected.itemResult.quantity) > 1 ? (selectedQuantity * recipeSelected.itemResult.quantity).ToString() : "";
        energyPreviewText.text = Mathf.RoundToInt(minigame != null ? minigame.GetEnergyExpenditure() : 1).ToString();
        
        foreach (RequiredItemSlot slot in requiredSlotsShown)
        {
            // Passes only the new multiplier, with null and -1 for the other arguments.
            slot.SetSlot(selectedQuantity, null, -1, -1);
        }
    }

    public override void UpdateSelection()
    {
        //Clear item icons
        foreach(Transform child in requirementView)
        {
            // Destroy is deferred to the end of the frame, so the old slots still exist until
            // then.
            Destroy(child.gameObject);
        }
        requiredSlotsShown = new List<RequiredItemSlot>();

        //Generate needed item UI
        List<ItemObject> generatedItems = GetUsedItems();
        // Starts as true, and any single shortfall clears it.
        hasItems = true;
        foreach (ItemObject item in generatedItems)
        {
            GameObject requiredSlot = Instantiate(requiredItemPrefab, requirementView);
            int invQuantity = GameManager.Instance.PlayerInventory.CheckInventoryForItem(item.itemSO);
            // Example: a recipe needs 2 iron and the quantity is 3, so stackQuantity is 6; with 5
            // in the inventory, crafting is blocked.
            if (invQuantity < item.stackQuantity) hasItems = false;
            RequiredItemSlot slotScript = requiredSlot.GetComponent<RequiredItemSlot>();
            slotScript.SetSlot(selectedQuantity, item.itemSO.artwork, invQuantity, item.stackQuantity);
            requiredSlotsShown.Add(slotScript);
        }
        
        //Show result
        itemName.text      = recipeSelected.itemResult.item.objectName;
        itemImage.sprite   = recipeSelected.itemResult.item.artwork;
        itemImage.color    = Color.white;
        
        AnimateItemImage();

        // Runs before UpdateQuantityUI; the quantity button then copies craftButtons' interactable
        // state as base.UpdateSelection left it.
        base.UpdateSelection();
        UpdateQuantityUI();
        quantitySelectorButton.interactable = craftButtons.interactable;
    }

    public override void MainInteraction(bool start)
    {
        //Don't stop crafting while holding arrow buttons
        if (! start && EventSystem.current.currentSelectedGameObject == quantitySelectorButton.gameObject)
        {
            Button b = craftButtons.GetComponent<Button>();
            if (b == null) 
                b = craftButtons.GetComponentInChildren<Button>();
            b.Select();
            return;
        }
        
        base.MainInteraction(start);
    }

    #endregion

    #region DESIGN SELECTION

    /// <summary>
    /// When you select an item from the list, it updates the text and item images accordingly.
    /// And if you select an item twice it moves the selection to the crafting buttons
    /// </summary>
    /// <param name="highlighted">The last highlighted slot</param>
    /// <param name="fullstack">If you clicked/selected while pressing shift</param>
    public override void SelectItem(GameObject highlighted, bool fullstack = false, bool goToGoButton = false)
    {
        // Objects that are not design buttons are ignored.
        AnvilDesignButton designButton = highlighted.GetComponent<AnvilDesignButton>();
        if (designButton == null)
            return;

        // Jumping to the crafting buttons only happens when the same design is selected a second
        // time.
        if (lastDesignButtonSelected != designButton)
            goToGoButton = false;

        lastDesignButtonSelected = designButton;
        
        recipeSelected = designButton.LinkedDesign;
        // Every new selection resets the quantity to 1 before the maximum is recomputed.
        selectedQuantity = 1;

        maxQuantity = GetMaxQuantity();

        if (goToGoButton && CanStartCrafting())
        {
            RuntimeManager.PlayOneShot(OnSelectDesignSFX);
            // performedSetup is false while Select runs and is set back to true right after.
            performedSetup = false;
            // Focus goes to the quantity selector when it is visible, and otherwise to the
            // crafting button, whether that sits on craftButtons itself or on a child.
            Button t = quantitySelectorButton.gameObject.activeInHierarchy ? quantitySelectorButton : craftButtons.GetComponent<Button>();
            if (t == null) 
                t = craftButtons.GetComponentInChildren<Button>();
            t.Select();
            performedSetup = true;
        }
        
        UpdateSelection();
    }

    private int GetMaxQuantity()
    {
        // The result is the minimum over ingredients of floor(owned / needed). With 7 iron needing
        // 2 and 4 coal needing 1, that is min(3, 4) = 3. An empty recipe leaves int.MaxValue, and
        // any short ingredient gives 0.
        int q = int.MaxValue;

        foreach (ItemQuantityCombo raw in recipeSelected.recipe)
        {
            int newQ = Mathf.FloorToInt((float)GameManager.Instance.PlayerInventory.CheckInventoryForItem(raw.item) / raw.quantity);
            if (q > newQ)
                q = newQ;
        }

        return q;
    }

    #endregion

    #region MOLD SWITCH

    public override void OnChangeTab(float direction, bool pressing)
    {
        if (EventSystem.current.currentSelectedGameObject == null)
            return;
        
        //Jump back into the list when trying to go left from the buttons
        if (direction < 0)
            if (EventSystem.current.currentSelectedGameObject.GetComponent<WTIHButtonStartCrafting>() != null || EventSystem.current.currentSelectedGameObject.GetComponent<WTIHButtonSkipCrafting>() != null)
            {
                EventSystem.current.SetSelectedGameObject(lastDesignButtonSelected.gameObject);
                return;
            }
        
        // Molds switch only on the press, not the release. Mathf.Sign turns any magnitude into ±1,
        // and returns 1 for zero.
        if (pressing && direction != 0 && EventSystem.current.currentSelectedGameObject == moldSelector)
        {
            ChangePage(Mathf.RoundToInt(Mathf.Sign(direction)));
        }
        else if (EventSystem.current.currentSelectedGameObject == quantitySelectorButton.gameObject)
        {
            // The quantity selector receives both press and release, so a hold can be stopped.
            ChangeQuantity(Mathf.RoundToInt(Mathf.Sign(direction)), pressing);
        }
    }

    private void ChangeQuantity(int direction, bool pressing)
    {
        // A press nudges the arrow and starts the hold loop; a release returns the arrow and stops
        // the loop.
        if (pressing)
        {
            AnimateArrowMovement(direction, true);
            quantityChangeCoroutine = StartCoroutine(ChangeQuantityCoroutine(direction));
        }
        else if (quantityChangeCoroutine != null)
        {
            AnimateArrowMovement(direction, false);
            StopCoroutine(quantityChangeCoroutine);
        }
    }

    public void ChangeQuantityByOne(int direction)
    {
        // Clamped without wrapping, unlike the held-input coroutine.
        selectedQuantity = Mathf.Clamp(selectedQuantity + direction, 1, maxQuantity);
        UpdateQuantityUI();
    }

    private IEnumerator ChangeQuantityCoroutine(int direction)
    {
        // A new press at either limit wraps once and ends: left at 1 jumps to maxQuantity, and
        // right at maxQuantity jumps to 1.
        if (selectedQuantity <= 1 && direction < 0)
        {
            selectedQuantity = maxQuantity;
            AnimateArrowMovement(direction, false);
            
            if (!OnChangeQuantitySFX.IsNull)
                RuntimeManager.PlayOneShot(OnChangeQuantitySFX);
            
            UpdateQuantityUI();
            yield break;
        }
        
        if (selectedQuantity >= maxQuantity && direction > 0)
        {
            selectedQuantity = 1;
            AnimateArrowMovement(direction, false);
            
            if (!OnChangeQuantitySFX.IsNull)
                RuntimeManager.PlayOneShot(OnChangeQuantitySFX);
            
            UpdateQuantityUI();
            yield break;
        }

        float timeBetweenIncrease = initialTimeBetweenIncrease;
        
        // Steps repeatedly, with the wait shrinking each time. With maxQuantity 5 and quantity 2,
        // holding right gives 3, 4, 5 and then stops.
        while (true)
        {
            selectedQuantity += direction;

            if (!OnChangeQuantitySFX.IsNull)
                RuntimeManager.PlayOneShot(OnChangeQuantitySFX);
            
            UpdateQuantityUI();

            // Stops at either limit, so holding never wraps; wrapping needs a fresh press.
            if (selectedQuantity >= maxQuantity || selectedQuantity <= 1)
                yield break;

            yield return new WaitForSeconds(timeBetweenIncrease);

            timeBetweenIncrease = Mathf.Clamp(timeBetweenIncrease - timeDecreaseOverTime, 0.1f, initialTimeBetweenIncrease);
        }
    }
    
    private void AnimateArrowMovement(int direction, bool pressing) 
    {
        var arrowRect = (direction < 0 ? leftQuantityArrow : rightQuantityArrow).rectTransform;
        var arrowPos  = direction < 0 ? localLeftQuantityArrowPos : localRightQuantityArrowPos;

        // A press offsets the arrow against the direction, relative to its current position: for a
        // positive offset, the left arrow moves +x and the right arrow −x. A release tweens it
        // back to its rest position.
        var newArrowPos = pressing
            ? arrowRect.localPosition - new Vector3(arrowXOffset, 0, 0) * direction
            : arrowPos;

        arrowMovement?.Kill();
        arrowMovement = DOTween.Sequence();
        arrowMovement.Append(arrowRect.DOLocalMove(newArrowPos, timeToMoveArrow).SetEase(Ease.Linear));
    }

    public void ChangePage(int direction)
    {
        // Stops at the ends without wrapping.
        if (direction < 0 && currentIndex <= 0 || direction > 0 && currentIndex >= moldsInUI.Count - 1)
        {
            return;
        }
        
        // ChangePage is public, so it can be called while something else has focus; focus is moved
        // to the mold selector.
        if (EventSystem.current.currentSelectedGameObject != moldSelector)
            EventSystem.current.SetSelectedGameObject(moldSelector);
        
        RuntimeManager.PlayOneShot("event:/UI/Craft/Anvil Switch Page");
        currentIndex += direction;
        
        if (currentIndex < 0) currentIndex = moldsInUI.Count - 1;
        if (currentIndex >= moldsInUI.Count) currentIndex = 0;

        selectedMold = moldsInUI[currentIndex].type;
        SetArrows();
        
        // Kill(true) finishes any running slide at once before a new one starts.
        moldSlide?.Kill(true);
        moldSlide = DOTween.Sequence();
        
        for(int i = 0; i < molds.Length; i++)
        {
            // Each slot tweens to the position and scale of slot i - direction. With direction +1,
            // slot 3 takes the centre at alpha 1, slot 1 moves to slot 0 and fades out, and slot 0
            // is skipped.
            if (i - direction >= 0 && i - direction < molds.Length)
            {
                Transform    moldTransform      = molds[i].transform;
                Transform    tempTransform = molds[i - direction].transform;
                float        startPos      = tempTransform.localPosition.x;
                float        startScale    = tempTransform.localScale.x;

                bool FirstOrLast = false;
                // Fades to 0 the slot leaving the visible three, and the edge slot whose neighbour
                // would be past the end of moldsInUI.
                if (currentIndex == 0 && i == 0 || currentIndex == moldsInUI.Count - 1 && i  == 4|| direction > 0 && i == 1 || direction < 0 && i == 3) FirstOrLast = true;

                float targetAlpha = FirstOrLast ? 0 : 0.5f;
                if(i - direction == 2) targetAlpha = 1;
                

                // All tweens are inserted at time 0, so they play in parallel.
                moldSlide.Insert(0, moldTransform.DOLocalMoveX(startPos,   slideDuration));
                moldSlide.Insert(0, moldTransform.DOScale(startScale, slideDuration));
                moldSlide.Insert(0, moldTransform.GetComponent<CanvasGroup>().DOFade(targetAlpha, slideDuration));
            }
        }

        // After the slide, SetMoldImages snaps the slots back to their rest transforms with the
        // new sprites; a running refresh is stopped first so two never overlap.
        moldSlide.OnComplete(() =>
        {
            if (updateSelectionCoroutine != null)
                StopCoroutine(updateSelectionCoroutine);
            updateSelectionCoroutine = StartCoroutine(UpdateSelectionAfterTabChange());
        });
    }

    private IEnumerator UpdateSelectionAfterTabChange()
    {
        SetMoldImages();
        ShowRelevantDesigns();

        // Waits a frame because Destroy is deferred; otherwise GetChild(0) would still return an
        // old button. Row 0 must then hold at least one design.
        yield return null;
        
        recipeSelected = designLines[0].GetChild(0).GetComponent<AnvilDesignButton>().LinkedDesign;
        selectedQuantity = 1;
        maxQuantity = GetMaxQuantity();
        UpdateSelection();
    }

    private void SetMoldImages()
    {
        int left2       = currentIndex - 2;
        int left1       = currentIndex - 1;
        int right1      = currentIndex + 1;
        int right2      = currentIndex + 2;

        // Slots 0 to 4 show molds currentIndex-2 to currentIndex+2. With index 0 and 3 molds,
        // slots 0 and 1 are hidden, slot 2 shows mold 0, slot 3 shows mold 1 at half alpha, and
        // slot 4 holds mold 2 at alpha 0, ready to slide in.
        int[] slotIndexToMold = new[]
        {
            left2, left1, currentIndex, right1, right2
        };
        
        //Assign each image differently
        for (int i = 0; i < molds.Length; i++)
        {
            int indexToShow = slotIndexToMold[i];
            
            molds[i].transform.localPosition = moldPositions[i];
            molds[i].transform.localScale = moldScales[i];
            if (indexToShow < 0 || indexToShow >= moldsInUI.Count)
            {
                molds[i].GetComponent<CanvasGroup>().alpha = 0;
                continue;
            }

            molds[i].sprite = moldsInUI[indexToShow].sprite;
            if (i == 2)
            {
                molds[i].GetComponent<CanvasGroup>().alpha = 1;
            }
            else if (i == 1 || i == 3)
            {
                molds[i].GetComponent<CanvasGroup>().alpha = 0.5f;

            }
            else
            {
                molds[i].GetComponent<CanvasGroup>().alpha = 0;
            }
        }
    }

    private void ShowRelevantDesigns()
    {
        //Clear the design prefabs
        foreach (Transform line in designLines)
        {
            foreach(Transform child in line)
            {
                Destroy(child.gameObject);
            }
        }

        // The title key is built from the enum name of selectedMold.
        moldName.text = DialogueManager.GetLocalizedText("UI_Title_" + selectedMold);
        
        //If tutorial stuff
        if (inTutorial && tutorialDesign != null)
        {
            Transform       linePos         = designLines[0];
            GameObject      instance        = Instantiate(designButtonPrefab, linePos);
            (instance.transform as RectTransform).anchoredPosition = Vector3.zero;
            instance.GetComponent<AnvilDesignButton>().SetButton(tutorialDesign);
            return;
        }
        
        //Show current mold
        AnvilDesign[] designs = BlacksmithManager.AllAnvilDesignsInGame.Where(x => x.mold == selectedMold).ToArray();
        foreach (AnvilDesign design in designs)
        {
            //Discover the items
            design.itemResult.item.Discovered = true;
            if (design.itemResult.item.grindResult != null && design.itemResult.item.grindResult.item != null)
                design.itemResult.item.grindResult.item.Discovered = true;
            
            //Add piece to the right line
            Transform line = designLines[0];
            // The row is chosen by a substring of the design's asset name.
            if (design.name.Contains("1x1"))
            {
                line = designLines[1];
            }
            else if (design.name.Contains("1x2"))
            {
                line = designLines[2];
            }
            
            GameObject instance = Instantiate(designButtonPrefab, line);
            (instance.transform as RectTransform).anchoredPosition = Vector3.zero;
            instance.GetComponent<AnvilDesignButton>().SetButton(design);
        }
    }

    private void SetArrows()
    {
        // Each arrow hides at its own end, since ChangePage does not wrap.
        leftArrow.gameObject.SetActive(currentIndex != 0);
        rightArrow.gameObject.SetActive(currentIndex != moldsInUI.Count - 1);
    }

    #endregion

    #region GETTERS

    protected override List<ItemObject> GetUsedItems()
    {
        List<ItemObject> items = new List<ItemObject>();
        foreach (ItemQuantityCombo raw in recipeSelected.recipe)
        {
            // Each ingredient is scaled by the selected quantity; UpdateSelection compares these
            // totals with the inventory.
            items.Add(new ItemObject(raw.item, raw.quantity * selectedQuantity));
        }

        return items;
    }

    protected override List<ItemObject> GetCraftedItem(int result)
    {
        // Returns null when no design is selected.
        if (recipeSelected == null)
            return null;

        List<ItemObject> items = new List<ItemObject>();
        if (!recipeSelected.itemResult.item.Discovered)
            recipeSelected.itemResult.item.Discovered = true;
        
        // The amount is selectedQuantity times the result quantity, and the quality comes from the
        // minigame result through PlayerStats.GetCraftedQuality.
        ItemObject   item = new ItemObject(recipeSelected.itemResult.item, selectedQuantity * recipeSelected.itemResult.quantity, PlayerStats.GetCraftedQuality(result));
        items.Add(item);

        return items;
    }

    #endregion
    
    
    private void AnimateItemImage()
    {
        // Killing the old sequence lets a quick change of selection restart the pop-in from its
        // beginning.
        if (itemImageAnimationSequence != null)
            itemImageAnimationSequence.Kill();
        
        // The image starts transparent at 1.2 scale and fades in while shrinking to 1 over 0.25 s.
        itemImage.color = new Color(1, 1, 1, 0);
        itemImage.transform.localScale = Vector3.one * 1.2f;
            
        itemImageAnimationSequence = DOTween.Sequence();
        itemImageAnimationSequence.Insert(0, itemImage.DOFade(1, .25f));
        itemImageAnimationSequence.Insert(0, itemImage.transform.DOScale(1, .25f));
    }

    protected override bool SeenTutorial => TutorialTracker.HasUsedAnvil;
    protected override void SetTutorial()
    {
        TutorialTracker.HasUsedAnvil = true;
    }

    /// <summary>
    /// Pairs a discovered mold type with its carousel sprite; OnEnable sorts a list of these by
    /// type.
    /// </summary>
    public struct MoldInUI
    {
        public readonly AnvilDesign.MoldType type;
        public readonly Sprite sprite;
        
        public MoldInUI(AnvilDesign.MoldType t, Sprite image)
        {
            type = t;
            sprite = image;
        }
    }
}
