/*
 * Runs a codex window that lists NPCs, buildings or tutorials according to the selected tab,
 * filters them with discovery and category toggles, and shows a details panel for the selected
 * entry. OnEnable wires the tab buttons, finds the special filters by name, selects the starting
 * tab and rebuilds the list. FirstFrameSetup runs after the open animation and sets up the scroll
 * helpers and the first selection. Each LateUpdate polls for tab and EventSystem selection
 * changes, rebuilding the list or refreshing the details to match. The list is built by a
 * coroutine in batches into the entries dictionary, which UpdateList later re-filters through
 * CheckFilters.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FMODUnity;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine.Wrappers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using EntityType = PixelCrushers.QuestMachine.Wrappers.EntityType;

public class CodexManager : SimpleUIWindow {
	[SerializeField] private EventReference OnBackSFX;
	
	
	[Header("Codex")]
	[SerializeField] private UITabGroup tabGroup;
	[SerializeField] private UITabButton startingTab;
	
	[Space]
	[SerializeField] private TextMeshProUGUI filtersTitle;
	[SerializeField] private CodexFilterCategory[] filterCategories;
	[SerializeField] private CodexFilter[] filters;
	[Space]
	[SerializeField] private ScrollRect filtersScroll;
	[SerializeField] private Transform filtersTop;
	[SerializeField] private Transform filtersBottom;


	[Space]
	[SerializeField] private TextMeshProUGUI titleText;
	[SerializeField] private ScrollRect scrollRect;
	[SerializeField] private Transform top;
	[SerializeField] private Transform bottom;
	[SerializeField] private GameObject codexButton;
	
	
	
	
	[Header("Details")]
	[SerializeField] private GameObject detailsWindow;
	[SerializeField] private TextMeshProUGUI pageTitle;
	[SerializeField] private TextMeshProUGUI description;
	[SerializeField] private Transform defaultImageTemplate;
	[SerializeField] private Transform tutorialImageTemplate;
	[SerializeField] private Image defaultImage;
    [SerializeField] private Image characterPortrait;
    [SerializeField] private Image tutorialImage;
    [SerializeField] private Transform tutorialButtons;


	/// <summary>
	/// Last non-discovery filter passed to UpdateList; a full refresh sets it to null, which lifts
	/// the category restriction in CheckFilters.
	/// </summary>
	private CodexFilter selectedFilter;
	/// <summary>
	/// Found by GameObject name in OnEnable; CheckFilters reads these toggles without null checks,
	/// so filters with these names must exist.
	/// </summary>
	private CodexFilter discoveredFilter;
	private CodexFilter undiscoveredFilter;
	private CodexFilter allFilter;
    
    /// <summary>
    /// True from the end of FirstFrameSetup until CloseUI.
    /// </summary>
    public bool init { get; private set; }
	/// <summary>
	/// Maps each listed element to its button; a new dictionary is made on every rebuild.
	/// </summary>
	private Dictionary<Object, CodexButton> entries;
	
	
	
	
	
	/// <summary>
	/// Compared every LateUpdate so that a tab change made by navigation, not just a click, also
	/// rebuilds the list.
	/// </summary>
	private GameObject lastSelectedTab;
	private GameObject lastSelectedObject;
	
	/// <summary>
	/// Kept so that a new rebuild or closing the window can stop a batch build still in progress.
	/// </summary>
	private Coroutine instantiateEntriesCoroutine;


	protected override void LateUpdate() {
		if (!gameObject.activeInHierarchy) {
			return;
		}
		
		// Once the open animation has stopped playing, this window claims itself as the current
		// window.
		if (animationSequence != null && !animationSequence.IsPlaying() && UIManager.Instance.CurrentWindow != this) {
			UIManager.Instance.CurrentWindow = this;
		}

		if (tabGroup.SelectedTab != null && lastSelectedTab != tabGroup.SelectedTab.gameObject) {
			lastSelectedTab = tabGroup.SelectedTab.gameObject;
			UpdateList(null);
		}

		// Only a change to a non-null selection counts, so losing focus keeps the last details;
		// the panel is visible only while a codex button is selected.
		if (lastSelectedObject != EventSystem.current.currentSelectedGameObject && EventSystem.current.currentSelectedGameObject != null) {
			lastSelectedObject = EventSystem.current.currentSelectedGameObject;
			detailsWindow.SetActive(lastSelectedObject.GetComponent<CodexButton>() != null);
			UpdateDetails();
		}
	}


	protected override void OnEnable() {
		base.OnEnable();
		
		filtersTitle.text = DialogueManager.GetLocalizedText("Filter_Section_Title");
		
		foreach (UITabButton tab in tabGroup.tabButtons) {
			Button tabButton = tab.GetComponent<Button>();

			// Clearing first keeps repeated enables from stacking duplicate handlers on the same
			// button.
			tabButton.onClick.RemoveAllListeners();
			tabButton.onClick.AddListener(() => {
				tab.Select();
				UpdateList(null);
			});
		}
		
		
		// Fallback that collects the filters from the filter scroll content when none are
		// assigned.
		if (filters == null || filters.Length <= 0) {
			filters = filtersScroll.content.GetComponentsInChildren<CodexFilter>().ToArray();
		}

		foreach (CodexFilter filter in filters) {
			// The first filter with each name wins, and the loop stops as soon as all three are
			// found.
			if (filter.name == "Discovered" && discoveredFilter == null) {
				discoveredFilter = filter;
			}

			if (filter.name == "Undiscovered" && undiscoveredFilter == null) {
				undiscoveredFilter = filter;
			}

			if (filter.name == "ALL" && allFilter == null) {
				allFilter = filter;
			}

			if (discoveredFilter != null && undiscoveredFilter != null && allFilter != null) {
				break;
			}
		}

		// Resets the list to its top before it is rebuilt.
		scrollRect.content.localPosition = Vector3.zero;

		//update scrolling + content
		startingTab.Select(true);
		lastSelectedTab = tabGroup.SelectedTab.gameObject;
		UpdateList(null);
		
		titleText.text = DialogueManager.GetLocalizedText("Codex_Text");
	}


	//this method gets called after first open animation has been played
	//use this for selecting first UI entry
	public override void FirstFrameSetup() {
		startingTab.Select(true);
		lastSelectedTab = tabGroup.SelectedTab.gameObject;
		
		firstFrame = true;
		GameManager.Instance.InputHandler.ActivateInput();

		// Registers each current list child with its scroll helper, passing the top and bottom
		// markers as bounds; only the first sibling gets clipY.
		foreach (Transform item in scrollRect.content) {
			WTIHScroll s = item.GetComponent<WTIHScroll>();
			
			if (s == null) continue;
			s.SetScrollToMe(1f, scrollRect, new[] { top.position, bottom.position });
			s.clipY = item.transform.GetSiblingIndex() == 0;
		}

		foreach (CodexFilter filter in filters) {
			filter.GetComponent<WTIHScroll>().SetScrollToMe(1f, filtersScroll, new[] { filtersTop.position, filtersBottom.position });
		}
		
		foreach (CodexFilterCategory filter in filterCategories) {
			filter.GetComponentInChildren<WTIHScroll>(true).SetScrollToMe(1f, filtersScroll, new[] { filtersTop.position, filtersBottom.position });
		}
		
		// Selects the first selectable in the list, or the first child of the tab group when the
		// list has none yet.
		SetSelection();
		
        init = true;

		base.FirstFrameSetup();
	}


	private void SetSelection() {
		Selectable firstItem = scrollRect.content.GetComponentInChildren<Selectable>();
		EventSystem.current.SetSelectedGameObject(firstItem != null ? firstItem.gameObject : tabGroup.transform.GetChild(0).gameObject );
	}


	public override void CloseUI() {
        init = false;
		firstFrame = false;

		UIManager.Instance.PauseMenu.OpenUI();
		
		if (!OnBackSFX.IsNull) {
			RuntimeManager.PlayOneShot(OnBackSFX);
		}
		
		// Kill(false) stops the open animation without jumping it to its end state.
		animationSequence?.Kill(false);
		EventSystem.current.SetSelectedGameObject(null);

		// Stops the batch build so no more buttons are spawned into a closing window.
		if (instantiateEntriesCoroutine != null) {
			StopCoroutine(instantiateEntriesCoroutine);
		}
		
		//close animation
		CloseAnimation();
		Closing = true;
	}




	//for supporting large amounts of entries
	
	private void InstantiateEntries() {
		// Stopping the old build first keeps buttons from a previous tab from being added
		// alongside the new ones.
		if (instantiateEntriesCoroutine != null) {
			StopCoroutine(instantiateEntriesCoroutine);
		}

		instantiateEntriesCoroutine = StartCoroutine(InstantiateEntriesCoroutine());
	}


	private IEnumerator InstantiateEntriesCoroutine() {
		// The dictionary is replaced before the first yield, so UpdateList running in between only
		// sees the buttons made so far; later buttons apply the current filters as they are made.
		entries = new Dictionary<Object, CodexButton>();
		
		//delete old codex buttons
		foreach (Transform oldEntry in scrollRect.content) {
			// Destroy takes effect at the end of the frame, so old buttons stay children until
			// then.
			Destroy(oldEntry.gameObject);
		}
		
		// With no tab selected the empty name falls through to the NPC list.
		Object[] elementsToShow = GetCorrespondingElements(tabGroup.SelectedTab == null ? "" : tabGroup.SelectedTab.name);
		for (int index = 0; index < elementsToShow.Length; index++) {
			Object unlockable = elementsToShow[index];
			
			GameObject b = Instantiate(codexButton, scrollRect.content);
			b.name = unlockable.name;

			CodexButton button = b.GetComponent<CodexButton>();
			button.SetButton(unlockable);
			
			entries.Add(unlockable, button);
			// Each new button is shown or hidden by the filters as they are when it is made.
			b.SetActive(CheckFilters(unlockable));

			// Pauses after index 18, 36 and so on, so the first frame makes 19 buttons and each
			// later frame makes 18.
			if (index != 0 && index % 18 == 0) {
				yield return new WaitForEndOfFrame();
			}
		}
	}



	//filtering
	public void UpdateList(CodexFilter filter) {
		
		//refresh list
		if (filter == null) {
			// A null filter means a full refresh: the buttons are rebuilt for the selected tab and
			// the toggles are reset.
			InstantiateEntries();
			
			
			//showing or hiding parts of list based on the tab
			foreach (CodexFilterCategory category in filterCategories) {
				// The Villages category is only visible on the starting tab.
				if (category.name == "Villages") {
					category.gameObject.SetActive(tabGroup.SelectedTab == startingTab);
				}
			}
		}


		// Reset state: only Discovered and ALL are on, so every discovered entry is shown.
		if (filter == null) {
			foreach (CodexFilter f in filters) {
				f.Toggle.isOn = f == discoveredFilter || f == allFilter;
			}
		}
		else if (filter != discoveredFilter && filter != undiscoveredFilter) {
			// For a category filter, every other non-discovery filter, ALL included, is switched
			// off, while the clicked filter keeps the state the UI gave it.
			foreach (CodexFilter f in filters) {
				if (f == discoveredFilter || f == undiscoveredFilter || f == filter) continue;
				 
				f.Toggle.isOn = f == filter;
			}
		}

		// Discovery toggles leave the category choice unchanged.
		if (filter != discoveredFilter && filter != undiscoveredFilter) {
			selectedFilter = filter;
		}
		
		//loop through the entries and hide or show them depending on filter
		foreach (KeyValuePair<Object, CodexButton> pair in entries) {
			// Re-filters only the buttons made so far; shown buttons are refreshed and their
			// scroll helpers re-registered.
			bool shown = CheckFilters(pair.Key);
			
			if (shown) {
				pair.Value.SetButton(pair.Key);
			}
			
			pair.Value.gameObject.SetActive(shown);
			
			WTIHScroll s = pair.Value.GetComponent<WTIHScroll>();
			s.SetScrollToMe(1f, scrollRect, new[] { top.position, bottom.position });
			s.clipY = pair.Value.transform.GetSiblingIndex() == 0;
		}
	}


	private bool CheckFilters(Object o) {
		System.Type type = o.GetType();
		switch (type) {
			// Exact type match; anything else goes to the CodexElement path.
			case var _ when type == typeof(EntityType):
				EntityType element = o as EntityType;

				
				// An NPC counts as discovered once met, except ox, which needs OxStep of at least
				// 3.
				bool discovered = GameManager.Instance.BlacksmithKnowledge.MetNPC(element.name);
				if (element.name.ToLower() == "ox") {
					discovered = DialogueLua.GetVariable("OxStep").asInt >= 3;
				}
				
				// With both discovery toggles off, nothing passes.
				bool matchesDiscovery = (discoveredFilter.Toggle.isOn && discovered) || (undiscoveredFilter.Toggle.isOn && !discovered);
				// Substring check on the filter's name: a filter named "AB" would match factions
				// named "A" or "B"; NPCs without a faction pass only with no selected filter or
				// ALL on.
				bool matchesSelectedTabFilter = selectedFilter == null || allFilter.Toggle.isOn || (element.faction != null && selectedFilter.name.Contains(element.faction.name));

				return matchesDiscovery && matchesSelectedTabFilter;
		}

		CodexElement element2 = o as CodexElement;
		// Elements that are neither EntityType nor CodexElement are hidden.
		if (element2 == null) {
			return false;
		}

		// Buildings count as discovered at level 1 or above rather than by their Discovered flag.
		bool discovered2 = type == typeof(Building) ? PlayerVillageManager.SimpleGetBuildingLevel(o as Building) > 0 : element2.Discovered;
		bool matchesDiscovery2 = (discoveredFilter.Toggle.isOn && discovered2) || (undiscoveredFilter.Toggle.isOn && !discovered2);
		return matchesDiscovery2;
	}


    /// <summary>
    /// Tab names compare case-insensitively; any unknown tab shows the NPCs.
    /// </summary>
    private static Object[] GetCorrespondingElements(string selectedTab) {
	    switch (selectedTab.ToLower()) {
		    case "buildings":
		    return BlacksmithManager.AllBuildingsInGame;
		    
		    case "tutorials":
		    return TutorialManager.AllTutorials;
		    
		    default:
		    return BlacksmithManager.AllNPCs;
	    }
    }


    public void UpdateDetails(bool changedList = false) {
	    
	    CodexButton button = EventSystem.current.currentSelectedGameObject == null ? null : EventSystem.current.currentSelectedGameObject.GetComponent<CodexButton>();

	    if (button == null) {
		    return;
	    }

	    Object element = button.LinkedElement;


        bool isEntityType = button.LinkedElement.GetType() == typeof(EntityType);
	    bool isTutorial =  button.LinkedElement.GetType() == typeof(Tutorial);
	    bool isBuilding = button.LinkedElement.GetType() == typeof(Building);
	    
	    
	    // Tutorials use their own image template, and NPCs use the portrait instead of the default
	    // image.
	    defaultImageTemplate.gameObject.SetActive(!isTutorial);
	    tutorialImageTemplate.gameObject.SetActive(isTutorial);
	    defaultImage.gameObject.SetActive(!isEntityType);
        characterPortrait.gameObject.SetActive(isEntityType);

	    bool discovered = true;
	    
	    if (isEntityType) {
		    // In the editor every NPC counts as met, but ox still depends on OxStep.
		    discovered = GameManager.Instance.BlacksmithKnowledge.MetNPC(element.name) || Application.isEditor;
		    if (element.name.ToLower() == "ox") {
			    discovered = DialogueLua.GetVariable("OxStep").asInt >= 3;
		    }
            
            characterPortrait.sprite = (element as EntityType)?.image;
            // Undiscovered entries show their art as a black silhouette.
            characterPortrait.color = discovered ? Color.white : Color.black;

            string keyValue = DialogueLua.GetLocalizedActorField(element.name, "Display Name").asString;
            pageTitle.text = discovered ? WTIHSubtitleUIPanel.CapitalizeCharacterName(keyValue) : "???";
            // Falls back to the element's own name when the localized display name is empty.
            if (discovered && pageTitle.text == "") {
                //can end here if localization key doesn't exist
                pageTitle.text = WTIHSubtitleUIPanel.CapitalizeCharacterName(element.name);
            }

            // Bio key comes from the upper-cased name with spaces as underscores, so "Old Man"
            // reads "Bio_OLD_MAN".
            description.text = discovered ? DialogueManager.GetLocalizedText("Bio_" + element.name.ToUpper().Replace(" ", "_")) : "???";
	    }
	    else if (isTutorial) {
		    discovered = (element as CodexElement).Discovered;
		    
		    
		    // Input prompts are only shown and rebuilt for discovered tutorials.
		    tutorialButtons.gameObject.SetActive(discovered);
		    if (discovered) {
			    AddTutorialButtons(element as Tutorial);
		    }
		    
		    tutorialImage.sprite = (element as CodexElement)?.artwork;
            tutorialImage.color = discovered ? Color.white : Color.black;
            
            (tutorialImageTemplate as RectTransform).sizeDelta = new Vector2(400, 250);

            pageTitle.text = discovered ? (element as CodexElement)?.objectName : "???";
		    description.text = discovered ? (element as CodexElement)?.description : "???";
	    }
	    else if (isBuilding) {
		    Building b = element as Building;
		    // In the editor every building shows all levels up to MaxLevel.
		    int buildingLevel = Application.isEditor ? b.MaxLevel : PlayerVillageManager.SimpleGetBuildingLevel(b);
            
		    discovered = buildingLevel > 0;
		    
		    defaultImage.sprite = (element as CodexElement).artwork;
		    defaultImage.color = discovered ? Color.white : Color.black;
		    
		    pageTitle.text = discovered ? (element as CodexElement)?.objectName : "???";

		    description.text = "";
		    // One paragraph per reached level: at level 2 this reads keys b.name_1_Upgrade and
		    // b.name_2_Upgrade, and at level 0 the description stays empty.
		    for (int level = 0; level < buildingLevel; level++) {
			    int levelToShow = level + 1;
			    description.text += "<b>" + DialogueManager.GetLocalizedText("Level_Text") + " " + levelToShow + ":</b> ";
			    description.text += DialogueManager.GetLocalizedText(b.name + "_" + levelToShow + "_Upgrade");
			    description.text += "\n \n";
		    }
	    }
	    else {
		    discovered = (element as CodexElement).Discovered;
            
		    defaultImage.sprite = (element as CodexElement).artwork;
		    defaultImage.color = discovered ? Color.white : Color.black;
		    
		    pageTitle.text = discovered ? (element as CodexElement)?.objectName : "???";

            description.text = discovered ? (element as CodexElement)?.description : "???";
	    }
    }


    private void AddTutorialButtons(Tutorial tutorial) {
	    //delete old buttons
	    foreach (Transform oldEntry in tutorialButtons) {
		    Destroy(oldEntry.gameObject);
	    }
	    
	    // Without a primary input no prompts are made, even if a secondary input exists.
	    if (tutorial.primaryInput == null) {
		    return;
	    }

	    foreach (int t in tutorial.primaryInputIndexes) {
		    ButtonPrompt.CreateButtonPrompt(tutorialButtons, tutorial.primaryInput, t, false);
	    }

	    if (tutorial.secondaryInput == null) {
		    return;
	    }
	    
	    // An empty RectTransform child separates the primary prompts from the secondary ones.
	    GameObject spacer = new GameObject("Spacer");
	    spacer.AddComponent<RectTransform>();
	    spacer.transform.SetParent(tutorialButtons);
	    
	    // SetParent keeps the world scale by default, so the local scale is reset to one.
	    spacer.transform.localScale = Vector3.one;
	    
	    foreach (int t in tutorial.secondaryInputIndexes) {
		    ButtonPrompt.CreateButtonPrompt(tutorialButtons, tutorial.secondaryInput, t, false);
	    }
    }
    
    
    
    
    
    /// <summary>
    /// Opening slides the window down; closing slides it back up.
    /// </summary>
    protected override void OpenAnimation() {
        VerticalSlideDown(transform as RectTransform, true);
    }
    protected override void CloseAnimation() {
        VerticalSlideUp(transform as RectTransform, false);
    }
    
}
