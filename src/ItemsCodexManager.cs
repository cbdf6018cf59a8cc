/*
 * Runs the items codex window, which lists the craftable and resource items from the items
 * database. It builds one button per item a batch at a time, then shows or hides each button by a
 * category filter combined with Discovered and Undiscovered toggles. Selecting a button fills the
 * details panel with the item's artwork, text, station and recipe, and masks anything the player
 * has not discovered. Building and filtering run as coroutines that CloseUI stops.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class ItemsCodexManager : SimpleUIWindow
{
    [Header("Items Codex")]
    [SerializeField]
    TextMeshProUGUI title;
    [SerializeField]
    Image blackBackground;
    [SerializeField]
    float blackBackgroundFade;
    
    [Space]
    [SerializeField]
    TextMeshProUGUI filtersTitle;
    [SerializeField]
    CodexFilterCategory[] filterCategories;
    [SerializeField]
    CodexFilter[] filters;
    
    [Space]
    [SerializeField]
    ScrollRect filtersScroll;
    [SerializeField]
    Transform filtersTop;
    [SerializeField]
    Transform filtersBottom;

    [Space]
    [SerializeField]
    ScrollRect scrollRect;
    [SerializeField]
    Transform top;
    [SerializeField]
    Transform bottom;
    [SerializeField]
    GameObject codexButton;

    [Header("Details")]
    [SerializeField]
    GameObject detailsWindow;
    [SerializeField]
    TextMeshProUGUI itemName;
    [SerializeField]
    TextMeshProUGUI description;
    [SerializeField]
    TextMeshProUGUI stationName;
    [SerializeField]
    TextMeshProUGUI listTitle;
    [SerializeField]
    Image itemImage;
    [SerializeField]
    GameObject templateItem;
    [SerializeField]
    Transform leftList;
    [SerializeField]
    Transform rightList;

    [SerializeField]
    Transform itemsGrid;
    [SerializeField]
    Transform gridSlotParent;
    [SerializeField]
    Transform gridImageParent;

    [Space]
    [SerializeField]
    TextMeshProUGUI itemsPinnedTitle;
    [SerializeField]
    TextMeshProUGUI itemsPinnedCount;

    GameObject lastSelectedObject;

    bool realClose;

    /// <summary>
    /// Set at the end of FirstFrameSetup and cleared by CloseUI, so it is true only while the
    /// window is set up and open.
    /// </summary>
    public bool init { get; private set; }

    /// <summary>
    /// Last category filter chosen; the Discovered and Undiscovered toggles are never stored here,
    /// so they combine with it instead of replacing it.
    /// </summary>
    CodexFilter selectedFilter;
    CodexFilter discoveredFilter;
    CodexFilter undiscoveredFilter;
    Sequence backgroundFading;

    protected override void OnEnable()
    {
        if (filters == null || filters.Length <= 0) filters = filtersScroll.content.GetComponentsInChildren<CodexFilter>(true).ToArray();

        base.OnEnable();
        UIManager.Instance.ToggleOnScreenUI(false);
        filtersTitle.text = DialogueManager.GetLocalizedText("Filter_Section_Title");

        foreach (CodexFilter fil in filters)
        {
            // The two discovery toggles are found by GameObject name, and the first match of each
            // is kept across later enables.
            if (fil.name == "Discovered" && discoveredFilter == null) discoveredFilter = fil;
            if (fil.name == "Undiscovered" && undiscoveredFilter == null) undiscoveredFilter = fil;

            if (discoveredFilter != null && undiscoveredFilter != null) break;
        }

        // Initiate items to show
        if (elementsToShow == null || elementsToShow.Length == 0) elementsToShow = BlacksmithManager.ItemsDatabase.Items.Where(x => x.mainCraftingStation != Item.CraftingStation.NONE || x.itemType == Item.ItemType.RESOURCE).ToArray();

        if (entries == null) entries = new Dictionary<Item, CodexButton>();

        // Add the buttons to the scroll
        InstantiateEntries();

        scrollRect.content.localPosition = Vector3.zero;
        // StartCoroutine runs the builder synchronously up to its first yield, so the first batch
        // of buttons exists before this resets the filters to Discovered plus ALL and starts the
        // filtering pass.
        UpdateList(null);

        title.text = DialogueManager.GetLocalizedText("Items_Codex_Title");
    }

    Item[] elementsToShow;

    Dictionary<Item, CodexButton> entries;

    Coroutine instantiateEntriesCoroutine;
    void InstantiateEntries()
    {
        if (instantiateEntriesCoroutine != null) StopCoroutine(instantiateEntriesCoroutine);
        instantiateEntriesCoroutine = StartCoroutine(InstantiateEntriesCoroutine());
    }
    IEnumerator InstantiateEntriesCoroutine()
    {
        // Once all entries exist the buttons are kept, and a later change to elementsToShow does not
        // rebuild them.
        if (entries != null && entries.Count > 0 && entries.Count >= elementsToShow.Length) yield break;

        // A fresh dictionary and emptied scroll content mean a partial earlier build is discarded
        // and every button is recreated.
        entries = new Dictionary<Item, CodexButton>();

        foreach (Transform fil in scrollRect.content) Destroy(fil.gameObject);

        for (int i = 0; i < elementsToShow.Length; i++)
        {
            Item item = elementsToShow[i];

            GameObject ite = Instantiate(codexButton, scrollRect.content);
            ite.name = item.name;
            CodexButton but = ite.GetComponent<CodexButton>();
            but.SetButton(item);

            entries.Add(item, but);

            // Spreads instantiation over frames: with 40 items, indices 0 to 18 (19 buttons) are
            // made before the first pause, 19 to 36 before the second, and the last 3 afterwards.
            if (i != 0 && i % 18 == 0) yield return new WaitForEndOfFrame();
        }
    }

    public override void FirstFrameSetup()
    {
        if (filters == null || filters.Length <= 0) filters = filtersScroll.content.GetComponentsInChildren<CodexFilter>(true).ToArray();

        base.FirstFrameSetup();

        // Each list button gets scroll-to-me bounds from the top and bottom markers; only the
        // first sibling clips on Y.
        foreach (Transform child in scrollRect.content)
        {
            WTIHScroll fil = child.GetComponent<WTIHScroll>();
            if (fil == null) continue;

            fil.SetScrollToMe(1, scrollRect, new Vector3[] { top.position, bottom.position });
            fil.clipY = child.transform.GetSiblingIndex() == 0;
        }

        foreach (CodexFilter child in filters)
        {
            WTIHScroll fil = child.GetComponent<WTIHScroll>();
            fil.SetScrollToMe(1, filtersScroll, new Vector3[] { filtersTop.position, filtersBottom.position });
        }

        foreach (CodexFilterCategory child in filterCategories)
        {
            child.GetComponentInChildren<WTIHScroll>(true).SetScrollToMe(1, filtersScroll, new Vector3[] { filtersTop.position, filtersBottom.position });
        }

        // Selects the first selectable in the item list, or the first filter when the list has
        // none.
        Selectable selectable = scrollRect.content.GetComponentInChildren<Selectable>();
        EventSystem.current.SetSelectedGameObject(selectable == null ? filters[0].gameObject : selectable.gameObject);

        init = true;
    }

    public override void CloseUI()
    {
        // init and firstFrame are cleared first so the window counts as not set up while the close
        // animation plays.
        init = false;
        firstFrame = false;

        if (!OnCloseSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(OnCloseSFX);
        }

        animationSequence?.Kill(false);
        EventSystem.current.SetSelectedGameObject(null);

        // Both coroutines are stopped so no buttons are created or refreshed once closing starts.
        if (instantiateEntriesCoroutine != null) StopCoroutine(instantiateEntriesCoroutine);
        if (updateButtonCoroutine != null) StopCoroutine(updateButtonCoroutine);

        CloseAnimation();
        Closing = true;

        // The HUD comes back only when no crafting station UI is active.
        if (UIManager.Instance.CraftingUI.ActiveStationUI == null)
        {
            UIManager.Instance.ToggleOnScreenUI(true);
        }
    }

    protected override void OnDisable()
    {
        if (realClose)
        {
            GameManager.Instance.InputHandler.ActivateInput();
        }

        base.OnDisable();
        realClose = false;
    }

    public void FadeBlackBackground(bool show)
    {
        backgroundFading?.Kill(false);
        backgroundFading = DOTween.Sequence();
        // The tween runs on unscaled time because showing the background sets timeScale to 0,
        // which would otherwise freeze the fade.
        backgroundFading.SetUpdate(true);

        Time.timeScale = show ? 0 : 1;

        // Alpha starts at the opposite end: with blackBackgroundFade 0.8, showing goes 0 to 0.8
        // over 0.25 seconds and hiding goes 0.8 to 0, then OnComplete sets the exact final alpha.
        blackBackground.color = new Color(0, 0, 0, show ? 0 : blackBackgroundFade);

        backgroundFading.Append(blackBackground.DOFade(show ? blackBackgroundFade : 0, 0.25f));
        backgroundFading.OnComplete(() => blackBackground.color = new Color(0, 0, 0, show ? blackBackgroundFade : 0));
    }

    protected override void OpenAnimation()
    {
        VerticalSlideDown(transform as RectTransform, true);
    }

    protected override void CloseAnimation()
    {
        VerticalSlideUp(transform as RectTransform, false);
    }

    protected override void LateUpdate()
    {
        if (!gameObject.activeInHierarchy) return;

        // Once the open animation sequence has stopped playing, the window registers itself as the
        // UI manager's current window.
        if (animationSequence != null && !animationSequence.IsPlaying() && UIManager.Instance.CurrentWindow != this) UIManager.Instance.CurrentWindow = this;

        if (lastSelectedObject != EventSystem.current.currentSelectedGameObject)
        {
            lastSelectedObject = EventSystem.current.currentSelectedGameObject;
            UpdateDetails();
        }
        if (string.IsNullOrEmpty(lastLanguage) || lastLanguage != Localization.Language)
        {
            lastLanguage = Localization.Language;
            lastInstructionsText = DialogueManager.GetLocalizedText("Items_Pinned_Text");
        }

        // Shows the localized label with the pin count out of 3; two pinned recipes give "label
        // (2/3)".
        itemsPinnedTitle.text = (lastInstructionsText + " (" + RecipePinsManager.ItemsPinned.Count.ToString() + "/3)");
    }

    string lastLanguage;
    string lastInstructionsText;

    /// <summary>
    /// Tells the codex manager what to show. Only entries with the given filter will show
    /// Null shows all.
    /// Passing DISCOVERED or undiscovered will filter by whether they have been discovered before, atop the currently applied filter (cannot be independently applied).
    /// </summary>
    /// <param name="filter"></param>
    public void UpdateList(CodexFilter filter)
    {
        if (filter == null) // All parameters
        {
            // With no filter, every toggle is switched off except Discovered and the one named
            // ALL, so Undiscovered starts off.
            foreach (CodexFilter fil in filters) fil.Toggle.isOn = fil == discoveredFilter || fil.name == "ALL"; // Reset filters to the default state
        }
        else if (filter != discoveredFilter && filter != undiscoveredFilter)
        {
            // A category filter switches on only itself among the categories and leaves the two
            // discovery toggles as they are.
            foreach (CodexFilter fil in filters)
            {
                if (fil == discoveredFilter || fil == undiscoveredFilter) continue;

                fil.Toggle.isOn = fil == filter;
            }
        }

        // Passing a discovery toggle leaves selectedFilter unchanged, so the current category
        // stays in force.
        if (filter != discoveredFilter && filter != undiscoveredFilter) selectedFilter = filter;

        ReloadButtons();
        detailsWindow.SetActive(false);
    }

    Coroutine updateButtonCoroutine = null;

    void ReloadButtons()
    {
        if (updateButtonCoroutine != null) StopCoroutine(updateButtonCoroutine);
        updateButtonCoroutine = StartCoroutine(UpdateButtonCoroutine());
    }

    IEnumerator UpdateButtonCoroutine()
    {
        for (int i = 0; i < entries.Count; i++)
        {
            // The loop rereads entries.Count on each pass, so buttons the builder adds while this
            // runs are still reached.
            KeyValuePair<Item, CodexButton> pair = entries.ElementAt(i);
            bool show = CheckFilters(pair.Key);

            if (show) pair.Value.SetButton(pair.Key);

            pair.Value.gameObject.SetActive(show);

            WTIHScroll fil = pair.Value.GetComponent<WTIHScroll>();
            if (fil == null) continue;

            // Scroll bounds and first-sibling clipping are applied again for each entry after its
            // visibility is set.
            fil.SetScrollToMe(1, scrollRect, new Vector3[] { top.position, bottom.position });
            fil.clipY = pair.Value.transform.GetSiblingIndex() == 0;
            
            if (i != 0 && i % 18 == 0) yield return new WaitForEndOfFrame();
        }
    }

    bool CheckFilters(Object o)
    {
        var item = o as Item;
        if (item == null) return false;

        // Discovery toggles gate every item: a discovered item needs Discovered on and an
        // undiscovered one needs Undiscovered on, so with both off nothing shows.
        var show = (item.Discovered && discoveredFilter.Toggle.isOn) ||
                   (!item.Discovered && undiscoveredFilter.Toggle.isOn);

        if (selectedFilter == null || selectedFilter == discoveredFilter || selectedFilter == undiscoveredFilter) return show;

        var showResource = selectedFilter.name == "RESOURCE" && item.itemType == Item.ItemType.RESOURCE;
       
        var showCrafting = selectedFilter.name == "CRAFTING" && item.itemType == Item.ItemType.PART;

        // Categories match by filter name, and TOOL covers axes, pickaxes and hammers; a
        // discovered pickaxe with Discovered on passes under TOOL or ALL but not under OBJECT.
        var showTool = selectedFilter.name == "TOOL" && (item.itemType == Item.ItemType.AXE || 
                                                         item.itemType == Item.ItemType.PICKAXE || 
                                                         item.itemType == Item.ItemType.HAMMER);
        
        var showGear = selectedFilter.name == "EQUIPMENT" && (item.itemType == Item.ItemType.BLADE || item.itemType == Item.ItemType.EQUIPMENT);
 
        var showObject = selectedFilter.name == "OBJECT" && item.itemType == Item.ItemType.OBJECT;

        var showAll = selectedFilter.name == "ALL";

        return show && (showResource || showCrafting || showTool || showGear || showObject || showAll);
    }

    public void UpdateDetails()
    {
        CodexButton but = EventSystem.current.currentSelectedGameObject == null ? null : EventSystem.current.currentSelectedGameObject.GetComponent<CodexButton>();

        // The list container (leftList's grandparent) and the grid are hidden first, and they stay
        // hidden when the selection is not a codex button.
        leftList.transform.parent.parent.gameObject.SetActive(false);
        itemsGrid.gameObject.SetActive(false);

        if (but == null) return;

        detailsWindow.SetActive(true);

        var item = but.LinkedElement as Item;
        var discovered = item.Discovered;

        itemImage.sprite = item.artwork;
        // Undiscovered items appear as a black silhouette, with "???" in place of the name and
        // description.
        itemImage.color = discovered ? Color.white : Color.black;

        itemName.text = discovered ? item.objectName : "???";

        // The description shows only for items with no main crafting station; craftable items use
        // the recipe area.
        description.gameObject.SetActive(item.mainCraftingStation == Item.CraftingStation.NONE);
        description.text = discovered ? item.description : "???";

        stationName.gameObject.SetActive(item.Discovered);
        // The station label comes from the localization key "Crafting_Station_" plus the enum
        // name, and it is hidden for undiscovered items.
        stationName.text = item.mainCraftingStation != Item.CraftingStation.NONE ? DialogueManager.GetLocalizedText("Crafting_Station_" + item.mainCraftingStation.ToString()) : "";

        listTitle.text = DialogueManager.GetLocalizedText("Items_Required_Text");

        foreach (Transform child in leftList) Destroy(child.gameObject);
        foreach (Transform child in rightList) Destroy(child.gameObject);

        if (discovered && item.mainCraftingStation != Item.CraftingStation.NONE)
        {
            // Assembly items show both the grid and the simple list; other stations show only the
            // list.
            if (item.mainCraftingStation == Item.CraftingStation.ASSEMBLY) ShowRecipeAsGrid(item);
            ShowRecipeAsSimpleList(item, templateItem);
        }
    }

    void ShowRecipeAsGrid(Item item)
    {
        itemsGrid.gameObject.SetActive(true);

        // Slot and image i under the two grid parents pair with recipe position i, so each parent
        // needs at least as many children as recipeToAssemble has entries.
        for (int i = 0; i < item.recipeToAssemble.Length; i++)
        {
            StorageSlot slot = gridSlotParent.GetChild(i).GetComponent<StorageSlot>();
            Image img = gridImageParent.GetChild(i).GetComponent<Image>();

            // Every cell starts transparent with the default slot colour; only filled positions
            // fade their artwork in over 0.125 seconds and get the neutral colour.
            img.color = new Color(1, 1, 1, 0);
            slot.ResetSlotColor();

            Item it = item.recipeToAssemble[i];

            if (it != null)
            {
                img.sprite = it.artwork;
                img.DOFade(1, 0.125f);

                slot.SetNeutralSlotColor();
            }
        }
    }

    void ShowRecipeAsSimpleList(Item item, GameObject templateItem)
    {
        leftList.transform.parent.parent.gameObject.SetActive(true);
        // Entries go to the right list when the left one already has five or more children.
        Transform listToShow = leftList.childCount >= 5 ? rightList : leftList;

        Item[] recipe = item.codexRecipe.ToArray();
        AddRecipeList(ref templateItem, listToShow, recipe);
    }

    void AddRecipeList(ref GameObject templateEntry, Transform parent, Item[] recipe)
    {
        if (recipe == null) return;

        List<ItemQuantityCombo> combos = new List<ItemQuantityCombo>();

        foreach (Item it in recipe)
        {
            if (it == null) continue;

            // Duplicates collapse into counts in order of first appearance: recipe [A, A, B] gives
            // "2 A" and "1 B" using each objectName; null slots are skipped.
            if (combos.FirstOrDefault(x => x.item == it) == null)
            {
                combos.Add(new ItemQuantityCombo(it, 1));
            }
            else combos.FirstOrDefault(x => x.item == it).quantity++;
        }

        foreach (ItemQuantityCombo combo in combos)
        {
            GameObject e = Instantiate(templateEntry, parent);
            e.name = ("Generated Entry");

            e.GetComponentInChildren<TextMeshProUGUI>().text = combo.quantity.ToString() + " " + combo.item.objectName;
            e.GetComponentInChildren<Image>().sprite = combo.item.artwork;
        }
    }

    /// <summary>
    /// On release of the second or third interaction input (start false), all pinned recipes are
    /// unpinned with the unpin sound.
    /// </summary>
    public override void SecondInteraction(bool start)
    {
        if (start) return;
        RecipePinsManager.UnpinAllRecipes();
    }
    
    public override void ThirdInteraction(bool start)
    {
        if (start) return;
        RecipePinsManager.UnpinAllRecipes();
    }
}
