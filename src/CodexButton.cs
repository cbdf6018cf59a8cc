/*
 * Drives one codex entry button. SetButton fills its art, its name and its faded or hidden look
 * from a linked NPC entity, building or codex element, and setting Visible applies that again. A
 * click listener is attached only while the button is selected. Pointer callbacks decide whether a
 * mouse click is the one that selects the button or a second one that acts. Acting on a discovered
 * assembly item toggles its pin in RecipePinsManager.ItemsPinned, and FixedUpdate mirrors that
 * list into the pin icon on every physics step.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using PixelCrushers.DialogueSystem;
using FMODUnity;

using PixelCrushers.QuestMachine;
using PixelCrushers.QuestMachine.Wrappers;

public class CodexButton : UnityEngine.MonoBehaviour, UnityEngine.EventSystems.ISelectHandler, UnityEngine.EventSystems.IDeselectHandler, 
UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerDownHandler, UnityEngine.EventSystems.IPointerExitHandler
{

    public Object LinkedElement {get; private set;}

    private bool visible;
    /// <summary>
    /// Setting it to true refreshes the display from the last linked element; setting it to false
    /// changes nothing on screen.
    /// </summary>
    public bool Visible
    {
        get { return visible; }
        set{
            visible = value;
            if (visible && LinkedElement != null)
            {
                SetButton(LinkedElement);
            }
        }
    }

    [SerializeField]
    Image background, regularImage, npcImage;

    [SerializeField]
    TextMeshProUGUI text;

    [SerializeField]
    Color unselectedColor;
    
    [SerializeField]
    GameObject pin, starIcon;

    [Space]
    [SerializeField]
    FMODUnity.EventReference OnHighlightSFX;

    Item linkedItem;

    RectTransform rect;

    /// <summary>
    /// Must run before the button is selected, since it caches the Button component that OnSelect
    /// and OnDeselect use.
    /// </summary>
    public void SetButton(Object element)
    {
        System.Type elementType = element.GetType(); 
        
        // NPC entities count as discovered once met, or always in the editor; buildings once their
        // level is above zero; CodexElement subclasses by their own flag; any other type counts as
        // undiscovered.
        bool discovered = elementType == typeof(PixelCrushers.QuestMachine.Wrappers.EntityType) ? GameManager.Instance.BlacksmithKnowledge.MetNPC(element.name) || Application.isEditor : elementType == typeof(Building) ? PlayerVillageManager.SimpleGetBuildingLevel(element as Building)>0 : elementType.IsSubclassOf(typeof(CodexElement))? (element as CodexElement).Discovered : false;
        LinkedElement = element;
        
        if(LinkedElement.GetType() == typeof(Item)) {
            linkedItem = LinkedElement as Item;
        }
        
        // Undiscovered entries get a half-transparent background, a black silhouette and "???" as
        // their text.
        background.color = new Color(1f, 1f, 1f, discovered? 1f : 0.5f);

        bool npc = elementType == typeof(PixelCrushers.QuestMachine.Wrappers.EntityType);
        npcImage.gameObject.SetActive(npc);
        regularImage.gameObject.SetActive(!npc);

        npcImage.color = regularImage.color = discovered? Color.white : Color.black;
        npcImage.sprite = regularImage.sprite = npc? (element as PixelCrushers.QuestMachine.EntityType).image : (element as CodexElement).artwork;

        string elementName = npc? DialogueLua.GetLocalizedActorField(element.name, "Display Name").asString : (element as CodexElement)?.objectName;

        if(starIcon != null) starIcon.SetActive(element.GetType() == typeof(Item) && (element as Item).donatedToCollector);

        text.text = discovered? elementName : "???";

        linkedButton = GetComponent<Button>();
    }

    Button linkedButton;

    public void OnSelect(BaseEventData eventData)
    {
        if(UIManager.Instance.CurrentWindow.PerformedSetup() && !OnHighlightSFX.IsNull)
            RuntimeManager.PlayOneShot(OnHighlightSFX);

        text.color = Color.white;

        linkedButton.onClick.AddListener(ClickEvent);
    }
    
    public void OnDeselect(BaseEventData eventData)
    {
        text.color = unselectedColor;

        linkedButton.onClick.RemoveListener(ClickEvent);

    }

    /// <summary>
    /// A mouse click on a button that was not yet selected when the pointer entered only selects
    /// it: the click is swallowed and registerClick is set, so the next click acts. Submit from
    /// keyboard or gamepad never sets usingMouse and acts at once.
    /// </summary>
    void ClickEvent()
    {
        if (usingMouse)
        {
            usingMouse = false;
            if (!registerClick)
            {
                registerClick = true;
                return;
            }
        }

        if(linkedItem != null && linkedItem.Discovered && linkedItem.mainCraftingStation == Item.CraftingStation.ASSEMBLY)
        {
            if(RecipePinsManager.ItemsPinned == null) { RecipePinsManager.ItemsPinned = new List<Item>(); };

            if(RecipePinsManager.ItemsPinned.Contains(linkedItem))
            {
                RecipePinsManager.ItemsPinned.Remove(linkedItem);
                RuntimeManager.PlayOneShot("event:/UI/Codex & Settings/Unpin Recipe");
            }
            else
            {
                // At most three recipes stay pinned; pinning a fourth drops the oldest, so [A,B,C]
                // plus D becomes [B,C,D].
                if(RecipePinsManager.ItemsPinned.Count >= 3)
                    RecipePinsManager.ItemsPinned.RemoveAt(0);

                RecipePinsManager.ItemsPinned.Add(linkedItem);
                RuntimeManager.PlayOneShot("event:/UI/Codex & Settings/Pin Recipe");
            }
        }
    }

    private void FixedUpdate()
    {
        if (linkedItem == null)
        {
            return;
        }
        pin.gameObject.SetActive(linkedItem != null && RecipePinsManager.ItemsPinned.Contains(linkedItem));
    }

    bool registerClick, usingMouse;
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Records whether this button was already selected when the pointer arrived, which decides
        // whether the next mouse click acts.
        registerClick = (EventSystem.current.currentSelectedGameObject == gameObject);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        registerClick = false;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        usingMouse = true;
    }


}
