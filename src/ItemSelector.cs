/*
 * Runs a carousel for picking an item of one type from the player inventory, and remembers the
 * last choice per item type across saves. Callers fill the list with SetItems and then Open it on
 * an owner. SelectItem steps the index with wraparound and animates the slots, and SetImages
 * redraws their sprites when the slide completes. ConfirmSelection stores the pick for the current
 * type and passes it to the owner's IUsable. RecordData and ApplyData persist that per-type memory
 * as parallel arrays of types and item names.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using PixelCrushers;
using System;

public class ItemSelector : Saver
{
    [Header("Item Selector Specific")]
    [SerializeField] private Sprite handSprite;
    [SerializeField] private Image[] Slots;
    [SerializeField] private Image[] BarFills;

    GameObject owner;
    public List<ItemObject> itemsInSelector;

    Item.ItemType currentTypeRequired;
    Item lastRelevantItem;
    /// <summary>
    /// Last confirmed Item per type; a null value means the empty hand was chosen.
    /// </summary>
    private Dictionary<Item.ItemType, Item> itemsLastSelected = new Dictionary<Item.ItemType, Item>();

    ItemObject currentlySelected;
    int currentIndex;

    Sequence slideSequence;
    [SerializeField] float slideDuration = 0.1f;
    ItemSelectorData i_data = new ItemSelectorData();

    bool firstFrame = true;

    private List<Vector3> slotPositions = new List<Vector3>();
    private List<Vector3> slotScales = new List<Vector3>();
    private float lateralSlotAlpha = 0.75f;

    /// <summary>
    /// The UI state switches to SELECTINGITEM on the first LateUpdate after Open, not inside Open
    /// itself.
    /// </summary>
    void LateUpdate()
    {
        if(firstFrame)
        {
            UIManager.Instance.State = UIManager.UIState.SELECTINGITEM;
            firstFrame = false;
        }
    }

    // Selector initialization
    public void Open(GameObject owner)
    {
        PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.USING);

        gameObject.SetActive(true);

        // Stores each slot parent's resting position and scale; SetImages reads them back by slot
        // index when it resets the carousel.
        for(int i = 0; i < Slots.Length; i++)
        {
            slotPositions.Add(Slots[i].transform.parent.localPosition);
            slotScales.Add(Slots[i].transform.parent.localScale);
        }
        // Slot 1 supplies the alpha for the inner side slots, so Slots needs at least two entries.
        lateralSlotAlpha = Slots[1].GetComponentInParent<CanvasGroup>().alpha;
        transform.position = owner.GetComponentInChildren<Interactable>().transform.GetChild(0).position + new Vector3(0f, 0.5f, 0.0f);

        UIManager.Instance.CurrentItemSelector = this;

        this.owner = owner;

        currentlySelected = null;   // Start with default
        currentIndex = 0;

        // Starts on the remembered item for currentTypeRequired if it is still in the list,
        // otherwise on index 0. This needs a non-empty list, which SetItems guarantees when
        // itemLevelRequired is 0.
        if(itemsLastSelected.ContainsKey(currentTypeRequired))
        {
            for(int i = 0; i < itemsInSelector.Count; i++)
            {
                if(itemsInSelector[i]?.itemSO == itemsLastSelected[currentTypeRequired])
                {
                    currentlySelected = itemsInSelector[i];
                    currentIndex = i;
                    break;
                }
            }
        }
        if(currentlySelected == null)
        {
            currentlySelected = itemsInSelector[currentIndex];
        }
        
        SetImages();

        firstFrame = true;
    }

    public void Close()
    {
        if(UIManager.Instance.CurrentItemSelector == this)
        {
            UIManager.Instance.CurrentItemSelector = null;
        }

        gameObject.SetActive(false);

        UIManager.Instance.State = UIManager.UIState.NONE;
    }

    /// <summary> Set available items in selector </summary>
    public int SetItems(Item.ItemType itemType, int itemLevelRequired = 0)
    {
        // Keeps items of the given type that meet the required level and have durability above
        // zero. The returned count includes the empty-hand entry when one is added.
        itemsInSelector = GameManager.Instance.PlayerInventory.ItemsInInventory
            .Where(x => x.itemSO.itemType == itemType && x.itemSO.itemLevel >= itemLevelRequired && x.durability > 0)
            .ToList();

        if(itemLevelRequired == 0)
        {
            itemsInSelector.Add(null);  // Null added to represent the empty hand
        }

        currentTypeRequired = itemType; // Update type required when setting items

        lastRelevantItem = itemsLastSelected.ContainsKey(itemType) ? itemsLastSelected[itemType] : null;
        
        return itemsInSelector.Count;
    }

    /// <summary> Select either the left or right item </summary>
    public void SelectItem(float direction)
    {   
        // Wraps one step at each end: with three items, -1 from index 0 gives 2, and +1 from index
        // 2 gives 0.
        currentIndex += Mathf.RoundToInt(direction);
        if(currentIndex < 0)
        {
            currentIndex = itemsInSelector.Count - 1;
        }
        if(currentIndex >= itemsInSelector.Count)
        {
            currentIndex = 0;
        }

        currentlySelected = itemsInSelector[currentIndex];

        SlideSlots(direction);
    }

    private void SlideSlots(float direction)
    {
        // Killing with completion fires the previous OnComplete, so SetImages snaps the slots back
        // to rest before the new slide starts.
        if(slideSequence != null)
        {
            slideSequence.Kill(true);
        }

        slideSequence = DOTween.Sequence();

        int dir = Mathf.RoundToInt(direction);

        // Each slot moves to the position, scale and alpha of slot i-dir; with dir 1, slot 2
        // slides into slot 1's place. A slot whose source falls outside the array stays still.
        for(int i = 0; i < Slots.Length; i++)
        {
            if(i-dir < 0 || i-dir >= Slots.Length)
            {
                continue;
            }

            Transform current = Slots[i].transform.parent;
            Transform origin = Slots[i-dir].transform.parent;

            Vector3 position = origin.localPosition;
            Vector3 scale = origin.localScale;

            float alpha = origin.GetComponentInParent<CanvasGroup>().alpha;

            // Movement
            slideSequence.Insert(0,  current.DOLocalMoveX(position.x, slideDuration));
            slideSequence.Insert(0,  current.DOScale(scale.x, slideDuration));
            slideSequence.Insert(0, current.GetComponent<CanvasGroup>().DOFade(alpha, slideDuration));
        }

        // SetUpdate(true) lets the slide run even while Time.timeScale is zero.
        slideSequence.OnComplete(SetImages).SetUpdate(true);  // Once movement is complete, update slots
    }
    

    public void ConfirmSelection()
    {   
        // Both branches store the selected itemSO under the current type, or null for the empty
        // hand. The ItemObject itself, possibly null, goes to the owner's IUsable.OnConfirm.
        if(itemsLastSelected.ContainsKey(currentTypeRequired))
        {  // Switch to key replace value
            itemsLastSelected[currentTypeRequired] = currentlySelected?.itemSO;   // Null if extracted item is emptiness
        }
        else
        { // Add pair
            if(currentlySelected == null || currentlySelected.itemSO == null)
            {
                itemsLastSelected.Add(currentTypeRequired, null);
            }
            else
            {
                itemsLastSelected.Add(currentTypeRequired, currentlySelected.itemSO);
            }
        }

        owner.GetComponent<IUsable>().OnConfirm(currentlySelected);
    }

    /// <summary> Sets the image for the list of available items </summary>
    private void SetImages()
    {
        // Neighbour indices wrap around the list. With three items and currentIndex 0, left is 2,
        // right is 1, far left is 1 and far right is 2. With a single item, all five slots show
        // it.
        int left = currentIndex-1;
        int right = currentIndex+1;

        if(left < 0)
        {
            left = itemsInSelector.Count-1;
        }
        if(right >= itemsInSelector.Count)
        {
            right = 0;
        }

        int fl = left - 1;
        int fr = right + 1;

        if(fl < 0)
        {
            fl = itemsInSelector.Count-1;
        }
        if(fr >= itemsInSelector.Count)
        {
            fr = 0;
        }

        int[] indexes = new int[]{fl, left, currentIndex, right, fr}; 

        // indexes holds five entries (far left, left, centre, right, far right), so Slots holds at
        // most five images, with the centre at index 2.
        for(int i = 0; i < Slots.Length; i++)    
        {
            int index = indexes[i];

            // Null entries are the empty hand: their durability bar is hidden and the hand sprite
            // is shown.
            bool barNotNull = itemsInSelector[index] != null;

            BarFills[i].transform.parent.gameObject.SetActive(barNotNull);
            if(barNotNull)
            {
                BarFills[i].fillAmount = itemsInSelector[index].durability / itemsInSelector[index].maxDurability;
            }

            if(itemsInSelector[index] != null && itemsInSelector[index].itemSO != null)
            {
                Slots[i].sprite = itemsInSelector[index].itemSO.artwork;
            }
            else
            {
                Slots[i].sprite = handSprite;
            }

            Slots[i].transform.parent.localPosition = slotPositions[i];
            Slots[i].transform.parent.localScale = slotScales[i];

            // The centre is fully opaque, inner neighbours use lateralSlotAlpha, and outer slots
            // are transparent until a slide fades them in.
            if(i == 2)
            {
                Slots[i].GetComponentInParent<CanvasGroup>().alpha = 1f;
            }
            else if(i == 1 || i == 3)
            {
                Slots[i].GetComponentInParent<CanvasGroup>().alpha = lateralSlotAlpha;
            }
            else
            {
                Slots[i].GetComponentInParent<CanvasGroup>().alpha = 0;
            }
        }
    }

    ///<summary> Saving/Loading Parameters </SUMMARY>
    ///
    /// SAVE
    public override string RecordData()
    {   /// Keys and values in dictionary must be saved sepparately
        // Entries are written in the dictionary's enumeration order, and a null item is saved as
        // an empty string.
        i_data.types = new Item.ItemType[itemsLastSelected.Count];
        i_data.itemNames = new string[itemsLastSelected.Count];
        for(int i = 0; i < itemsLastSelected.Count; i++)
        {
            i_data.types[i] = itemsLastSelected.ElementAt(i).Key;
            Item savedItem = itemsLastSelected.ElementAt(i).Value;
            i_data.itemNames[i] = savedItem != null ? savedItem.name : string.Empty;
        }

        return SaveSystem.Serialize(i_data);
    }

    /// LOAD
    public override void ApplyData(string s)
    {
        ItemSelectorData data = SaveSystem.Deserialize<ItemSelectorData>(s, i_data);

        // On a null result, the current memory is left unchanged.
        if(data == null)
        {
            return;
        }

        i_data = data;

        // Rebuilds the memory from the parallel arrays. An empty name loads as the empty hand, and
        // a type repeated in the data makes Add throw.
        itemsLastSelected = new Dictionary<Item.ItemType, Item>();

        for(int i = 0; i < i_data.types.Length; i++)
        {   // If value is a recipe
            string itemName = i_data.itemNames[i];
            // Names containing Recipe_Assembly load from Resources/Recipes; all others load from
            // Resources/Items.
            Item relevantItem = string.IsNullOrEmpty(itemName) ? null :
                Resources.Load<Item>(itemName.Contains("Recipe_Assembly") ? $"Recipes/{itemName}" : $"Items/{itemName}");

            itemsLastSelected.Add(i_data.types[i], relevantItem);
        }
    }


}
