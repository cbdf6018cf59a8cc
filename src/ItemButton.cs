/*
 * Drives one item cell in a storage grid. SetButton binds the cell to a slot and to either that
 * slot's item or a fresh copy of it. LateUpdate then polls the item's stack quantity every frame
 * and adjusts navigation mode and highlight color from shared static state: StorageUI.ItemHeld,
 * the EventSystem selection and AssemblyStationUI.FillingGrid. Pointer and selection events are
 * routed to whichever window UIManager.Instance reports as current, chosen by its runtime type.
 * Animations are DOTween sequences kept in fields, and each new animation kills the previous one
 * stored in the same field. LateUpdate dereferences linkedItem, so it must be set, by SetButton or
 * by serialization, before the component updates.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using System.Linq;
using Navigation = UnityEngine.UI.Navigation;

public class ItemButton : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerDownHandler, IPointerUpHandler
{

    /// <summary>
    /// Either the slot's own ItemObject or a copy made in SetButton; which one depends on the
    /// newItem flag passed there.
    /// </summary>
    [SerializeField]
    private ItemObject linkedItem;
    private ItemSlot linkedSlot;

    [Header("UI Elements")]
    public CanvasGroup buttonGroup;
    [SerializeField] private Image selectionImage;
    public Image itemImage;
    public TextMeshProUGUI textQuantity;
    public GameObject enchantedIcon;
    public GameObject selectedForDelivery;
    public TextMeshProUGUI quantitySelectedForDelivery;

    private Coroutine showInfoPlateRoutine;

    [Header("Animation Settings")]
    [SerializeField] private Color colorWhenSelected;
    [SerializeField] private float shrinkDuringClickScale = 0.8f;
    [SerializeField] private float blownUpScale = 1.2f;
    [SerializeField] private float timeToBlowUp = 0.5f;
    /// <summary>
    /// The select/deselect grow tween; BlowUpImageSection replaces it, and OnDisable kills it.
    /// </summary>
    private Sequence modifyingScaleSequence;
    /// <summary>
    /// buttonLift is shared by ResetButtonPosition, ButtonAssemblyAnimation,
    /// ButtonCollapseAnimation and LiftButton, each of which kills the running one first;
    /// buttonMovement belongs to MoveButton.
    /// </summary>
    private Sequence buttonLift, buttonMovement;

    /// <summary>
    /// The item image's parent at bind time, so ResetButtonPosition can return the image there and
    /// OnDestroy can tell whether it was moved away.
    /// </summary>
    private RectTransform itemImageParent;


    /// <summary>
    /// Last EventSystem selection seen by LateUpdate, so navigation is only re-evaluated when the
    /// selection changes.
    /// </summary>
    private GameObject lastGameObject;
    private Button button;

    public ItemObject LinkedItem {
        get {
            return linkedItem;
        }
    }

    public Sequence ButtonMovementAnimation {
        get {
            return buttonMovement;
        }
    }

    /// <summary>
    /// Writes go into the linked item, so when the item is shared with the slot, the slot's item
    /// moves too.
    /// </summary>
    public Vector2 GridPos {
        get {
            return linkedItem.gridPos;
        }
        set {
            linkedItem.gridPos = value;
        }
    }

    /// <summary>
    /// Null is ignored, so this property can replace the slot link but never clear it; SetButton
    /// assigns the field directly instead.
    /// </summary>
    public ItemSlot LinkedSlot {
        get {
            return linkedSlot;
        }
        set {
            if(value != null) {
                linkedSlot = value;
            }
        }
    }

    private void OnEnable()
    {
        button = GetComponent<Button>();
    }

    /// <summary>
    /// The slot's item is cleared only while the slot still refers to this button's item, so a slot
    /// that has since received another item keeps it.
    /// </summary>
    private void OnDisable() {
        modifyingScaleSequence?.Kill();
        if (LinkedSlot != null && LinkedSlot.LinkedItem == LinkedItem) {LinkedSlot.LinkedItem = null;}
    }

    /// <summary>
    /// ButtonAssemblyAnimation reparents the image under an animation parent, where it would not be
    /// destroyed along with this button, so it is destroyed explicitly.
    /// </summary>
    private void OnDestroy() {
        if (itemImage.transform.parent != itemImageParent) {
            Destroy(itemImage.gameObject);
        }
    }

    /// <summary>
    /// With newItem, the copy takes modifiedQuantity unless that is 0. For example, a slot stack of
    /// 10 with modifiedQuantity 3 gives a copy of 3, and with 0 gives a copy of 10.
    /// </summary>
    public void SetButton(ItemSlot s, bool newItem = false, int modifiedQuantity = 0)
    {
        linkedSlot = s;
        linkedItem = newItem ? new ItemObject(s.LinkedItem.itemSO, modifiedQuantity == 0 ? s.LinkedItem.stackQuantity : modifiedQuantity, s.LinkedItem.qualityIndex, s.LinkedItem.durability, s.LinkedItem.enchanted) : s.LinkedItem;

        if(!linkedItem.itemSO.Discovered) {
            linkedItem.itemSO.Discovered = true;
        }

        //making a clone if newItem is true will ensure that the transference of items between the player bag and chest don't interfere with one another in memory,
        //avoiding referencing the same Item Object in two different containers. 
        
        LinkedItem.gridPos = s.gridPos;
        // A quantity of 1 shows nothing, while 5 shows "5".
        textQuantity.text = "";
        if(linkedItem.stackQuantity > 1) {textQuantity.text += linkedItem.stackQuantity.ToString();}
        textQuantity.enabled = UIManager.ShowText;
        itemImage.sprite = linkedItem.itemSO.artwork;
        enchantedIcon.SetActive(LinkedItem.enchanted);
        CheckButtonInteractability();
        // Seeding this value stops LateUpdate from calling UpdateButton again on the next frame.
        lastCheckedQuantity = linkedItem.stackQuantity;

        itemImageParent = itemImage.transform.parent as RectTransform;

    }

    /// <summary>
    /// While an item is held, the held button gets navigation None and every other button gets
    /// Automatic. When the selection moves to an ItemButton, navigation becomes Automatic. When it
    /// moves to a non-button, navigation becomes None only if the collector or codex is open;
    /// otherwise the method returns early and skips the highlight update this frame.
    /// </summary>
    private void LateUpdate() {
        if(linkedItem.stackQuantity != lastCheckedQuantity) {
            lastCheckedQuantity = linkedItem.stackQuantity;
            UpdateButton();
        }

        if(StorageUI.ItemHeld != null) {
            ItemButton thisButton = GetComponent<ItemButton>();
            UIManager.SetButtonNavigation(button, StorageUI.ItemHeld != thisButton ? Navigation.Mode.Automatic : Navigation.Mode.None);
        } else if(EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject != lastGameObject) {
            lastGameObject = EventSystem.current.currentSelectedGameObject;
            ItemButton tempButton = lastGameObject.GetComponent<ItemButton>();
            bool newButtonSelected = tempButton != null;
            if (tempButton == null && (!UIManager.Instance.CollectorUI.gameObject.activeInHierarchy && !UIManager.Instance.ItemsCodexManager.gameObject.activeInHierarchy)) { return; }
            UIManager.SetButtonNavigation(button, newButtonSelected ? Navigation.Mode.Automatic : Navigation.Mode.None);
        }

        if(AssemblyStationUI.FillingGrid) {
            //Don't show the yellow highlight border if we're currently filling all empty slots in grid with this item
            selectionImage.color = new Color(0,0,0,0);
        } else {
            selectionImage.color = EventSystem.current.currentSelectedGameObject == this.gameObject ? 
            colorWhenSelected : new Color(0,0,0,0);
        }
        
    }

    /// <summary>
    /// The first matching context decides interactability, checked in order: crafting station,
    /// customer delivery, NPC recipient, item recipient, merchant, collector. If none matches, the
    /// current state is left unchanged. Inside a crafting station, a zero quantity always disables
    /// the button.
    /// </summary>
    private void CheckButtonInteractability()
    {
        if((UIManager.Instance.CurrentWindow != null) && UIManager.Instance.CurrentWindow.GetType().IsSubclassOf(typeof(CraftingStationUI))) {
            SetInteractability(linkedItem.stackQuantity != 0 && UIManager.Instance.CraftingUI.ActiveStationUI.ButtonInteractability(this));
            return;
        }
        
        if(CustomerDelivery.DeliveringItemTo != null) {
            SetInteractability(CustomerDelivery.ButtonInteractability(this));
            return;
        }
        
        if(NPCItemRecipient.InteractingWith != null) {
            SetInteractability(NPCItemRecipient.InteractingWith.ButtonInteractability(this));
            return;
        }
        
        if(ItemRecipient.InteractingWith != null) {
            SetInteractability(ItemRecipient.InteractingWith.ButtonInteractability(this));
            return;
        } 
        
        if(UIManager.Instance.StorageUI.InteractingWithMerchant != null) {
            SetInteractability(MerchantUI.CanSell(this));
            return;
        }

        if(UIManager.Instance.CollectorUI.gameObject.activeInHierarchy) {
            SetInteractability(CollectorUI.CheckValidItemButton(this));
        }
        
        
    }

    /// <summary>
    /// Unlike CheckButtonInteractability, only the crafting and collector contexts are re-evaluated
    /// here. Outside a crafting window, an image still enlarged on an unselected button is shrunk
    /// back first, and that branch skips the collector check.
    /// </summary>
    public void UpdateButton()
    {
        textQuantity.text = "";
        if(linkedItem.stackQuantity > 1) {textQuantity.text += linkedItem.stackQuantity.ToString();}
        itemImage.sprite = linkedItem.itemSO.artwork;

        //If the button is interacting with a crafting station, update it appropriately
        if(UIManager.Instance.CurrentWindow != null && UIManager.Instance.CurrentWindow.GetType().IsSubclassOf(typeof(CraftingStationUI))) {
            SetInteractability(linkedItem.stackQuantity != 0 && UIManager.Instance.CraftingUI.ActiveStationUI.ButtonInteractability(this));
        } else if(itemImage.transform.localScale.x > 1f && EventSystem.current.currentSelectedGameObject != this.gameObject) {
            BlowUpImageSection(false);
        } else if(UIManager.Instance.CollectorUI.gameObject.activeInHierarchy) {SetInteractability(CollectorUI.CheckValidItemButton(this));}
    }

    /// <summary>
    /// A disabled button is dimmed to half alpha, and the CanvasGroup blocks its input.
    /// </summary>
    private void SetInteractability(bool interactable)
    {
        buttonGroup.alpha = interactable ? 1f : 0.5f;
        buttonGroup.interactable = interactable;
    }

    /// <summary>
    /// Hovering selects this button only when nothing is held and it is interactable, which in turn
    /// fires OnSelect. Hovering is ignored with no window, a modal or help window, or while the
    /// grid is being filled.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if(UIManager.Instance.CurrentWindow == null || UIManager.Instance.CurrentWindow.GetType() == typeof(ModalWindow) || UIManager.Instance.CurrentWindow.GetType() == typeof(HelpWindow) || AssemblyStationUI.FillingGrid) {return;}

        if(StorageUI.ItemHeld == null && buttonGroup.interactable) {
            EventSystem.current.SetSelectedGameObject(this.gameObject);
        } else if (StorageUI.ItemHeld != null && StorageUI.ItemHeld != this) {
            //If someone is holding an item and this item button has a game object below it, call OnPointerEnter on that game object slot, to highlight the
            //corresponding spot on the storage grid
            Transform slotParent = transform.parent.parent.Find("Slot Parent");
            // The slot is found by name from the rounded grid position, so gridPos (2, 3) looks up
            // "Slot [2, 3]". If either the parent or the slot is missing, nothing happens.
            if(slotParent == null) {return;}
            int x = Mathf.RoundToInt(LinkedSlot.gridPos.x);
            int y = Mathf.RoundToInt(LinkedSlot.gridPos.y);
            Transform newButton = slotParent.Find("Slot [" + x + ", " + y + "]");

            if(newButton == null) {return;}
            
            newButton.GetComponent<StorageSlot>().OnPointerEnter(eventData);

        }
    }

    /// <summary>
    /// The shrink plays only when nothing is held, and a crafting station receives
    /// MainInteraction(true) on press.
    /// </summary>
    public void OnPointerDown(PointerEventData eventDate) {
        if(UIManager.Instance.CurrentWindow.GetType() == typeof(ModalWindow) || UIManager.Instance.CurrentWindow.GetType() == typeof(HelpWindow) || !buttonGroup.interactable || AssemblyStationUI.FillingGrid) {return;}
        if(StorageUI.ItemHeld == null) {ClickAnimation(true);} 

        if(UIManager.Instance.CurrentWindow.GetType().IsSubclassOf(typeof(CraftingStationUI))) {
            UIManager.Instance.CraftingUI.ActiveStationUI.MainInteraction(true);
        } 
    }

    /// <summary>
    /// On release the image returns to blownUpScale rather than 1, because the pressed button is
    /// still selected. During customer delivery, only the animation runs. The donation coroutine is
    /// started on UIManager, so it is not stopped if this button is disabled.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData) {
        if(UIManager.Instance.CurrentWindow.GetType() == typeof(ModalWindow) || UIManager.Instance.CurrentWindow.GetType() == typeof(HelpWindow) || !buttonGroup.interactable || AssemblyStationUI.FillingGrid) {return;}
        
        if(StorageUI.ItemHeld == null) {ClickAnimation(false);}

        if(CustomerDelivery.DeliveringItemTo != null) {return;}

        if(UIManager.Instance.CollectorUI.gameObject.activeInHierarchy) {
            UIManager.Instance.StartCoroutine(UIManager.Instance.CollectorUI.OnDonate(this));
        } else if(UIManager.Instance.CurrentWindow is StorageUI) {
            UIManager.Instance.StorageUI.MainInteraction(true);
        } else if (UIManager.Instance.CurrentWindow.GetType().IsSubclassOf(typeof(CraftingStationUI))) {
            UIManager.Instance.CraftingUI.ActiveStationUI.MainInteraction(false);
        }
    }

    /// <summary>
    /// The highlight sound plays only after the window has performed its setup. A pending quick
    /// swap suppresses it once and resets the flag.
    /// </summary>
    public void OnSelect(BaseEventData eventData)
    {
        if(UIManager.Instance.CurrentWindow == null) {return;}

        if(UIManager.Instance.CurrentWindow.PerformedSetup()) {
            if(!IsQuickSwapping) {
                FMODUnity.RuntimeManager.PlayOneShot("event:/UI/Inventory/Bag and Chest/Item Button Highlighting");
            } else {
                IsQuickSwapping = false;
            }
        }

        System.Type currentWindow = UIManager.Instance.CurrentWindow.GetType();

        if(currentWindow.IsSubclassOf(typeof(CraftingStationUI))) {
            (UIManager.Instance.CurrentWindow as CraftingStationUI).UpdateSelection();

            //The AssemblyStationUI also updates the item name text within its top bar
            if(currentWindow == typeof(AssemblyStationUI) && linkedItem != null && linkedItem.itemSO != null) {
                (UIManager.Instance.CurrentWindow as AssemblyStationUI).UpdateItemNameText(linkedItem.itemSO);
            }
        }

        BlowUpImageSection(true);
        selectionImage.color = colorWhenSelected;
        // The nearest StorageManager above this button becomes the last storage, and its info
        // plate, if any, shows this item.
        StorageUI.LastStorage = GetComponentInParent<StorageManager>();
        InfoDetailsWindow.LastSelectedItemButton = this.gameObject;

        if(StorageUI.LastStorage != null && StorageUI.LastStorage.LinkedInfoPlate != null) {
            StorageUI.LastStorage.LinkedInfoPlate.UpdateInfoPlate(linkedItem);
        }

    }

    /// <summary>
    /// Nothing changes while the grid is being filled, so the selection visuals stay as they are.
    /// </summary>
    public void OnDeselect(BaseEventData eventData)
    {
        if(AssemblyStationUI.FillingGrid) {return;}

        PerformDeselection();

        if(InfoDetailsWindow.LastSelectedItemButton == this.gameObject) {
            InfoDetailsWindow.LastSelectedItemButton = null;
        }
    }

    /// <summary>
    /// The held button keeps its enlarged state unless fromSwap is set. A swap also restores
    /// Automatic navigation, which LateUpdate had set to None on the held button.
    /// </summary>
    public void PerformDeselection(bool fromSwap = false) {
        if(!fromSwap && StorageUI.ItemHeld == this) {return;}
        BlowUpImageSection(false);
        selectionImage.color = new Color(0,0,0,0);
        
        if(fromSwap) {
            Navigation tempNavigation = new Navigation();
            tempNavigation.mode = Navigation.Mode.Automatic;
            GetComponent<Button>().navigation = tempNavigation;
        }
    }

    /// <summary>
    /// Killing the previous sequence keeps grow and shrink tweens from running against each other;
    /// the scale reaches blownUpScale or 1 over timeToBlowUp.
    /// </summary>
    private void BlowUpImageSection(bool shouldGrow)
    {
        modifyingScaleSequence?.Kill();
        modifyingScaleSequence = DOTween.Sequence();
        Vector3 endValue = shouldGrow ? Vector3.one * blownUpScale : Vector3.one;
        modifyingScaleSequence.Append(itemImage.transform.DOScale(endValue, timeToBlowUp));
    }

    /// <summary>
    /// This sequence is not stored, so nothing here kills it, and it always runs its 0.15 s.
    /// </summary>
    private void ClickAnimation(bool isClicking) {
        Sequence clickSequence = DOTween.Sequence();
        Vector3 endValue = isClicking ? Vector3.one * shrinkDuringClickScale : Vector3.one * blownUpScale;
        clickSequence.Insert(0, itemImage.transform.DOScale(endValue, 0.15f));
    }

    /// <summary>
    /// The button is reparented under the "Button Parent" beside the slot's parent and takes the
    /// slot's grid position. It slides over the given speed, then resizes over 0.1 s.
    /// </summary>
    public void MoveButton(StorageSlot slot, float speed = 0.1f) {
        Transform buttonParent = slot.transform.parent.parent.Find("Button Parent");
        this.transform.SetParent(buttonParent);
        GridPos = slot.Slot.gridPos;
        
        buttonMovement?.Kill();
        buttonMovement = DOTween.Sequence();
        RectTransform sizeReference = slot.transform as RectTransform;
        // The width is rounded down to a multiple of 8, so 101 becomes 101 - 5 = 96.
        int buttonSize = Mathf.RoundToInt(sizeReference.sizeDelta.x - (sizeReference.sizeDelta.x % 8f));
        buttonMovement.Append((transform as RectTransform)
            .DOAnchorPos(sizeReference.anchoredPosition, speed))
            .Append((transform as RectTransform).DOSizeDelta(new Vector2(buttonSize, buttonSize), 0.1f));
    }

    /// <summary>
    /// Undoes ButtonAssemblyAnimation: the image goes back under its own parent, is stretched and
    /// reset to scale 1, and slides to local zero over 0.5 s.
    /// </summary>
    public void ResetButtonPosition() {
        itemImage.transform.SetParent(itemImageParent);

        itemImage.rectTransform.anchorMin = Vector2.zero;
        itemImage.rectTransform.anchorMax = Vector2.one;
        itemImage.rectTransform.sizeDelta = itemImageParent.sizeDelta;

        itemImage.rectTransform.localScale = Vector3.one;
        buttonLift?.Kill();
        buttonLift = DOTween.Sequence();
        float timeToLift = 0.5f;

        buttonLift.Append(itemImage.transform.DOLocalMove(Vector3.zero, timeToLift));
    }

    /// <summary>
    /// Places the image on a circle around animationParent, at angle radiansOfSeparation ×
    /// currentEntry measured from +y toward +x. With radius 100 and separation π/2, entry 0 lands
    /// at (0, 100) and entry 1 at (100, 0). The return value is the move time.
    /// </summary>
    public float ButtonAssemblyAnimation(int currentEntry, float radius, float radiansOfSeparation, Transform animationParent) {
        float timeToMove = 0.35f;
        float xPos = Mathf.Sin((radiansOfSeparation) * currentEntry) * radius;
        float yPos = Mathf.Cos((radiansOfSeparation) * currentEntry) * radius;
        
        buttonLift?.Kill();
        buttonLift = DOTween.Sequence();


        itemImage.transform.SetParent(animationParent);
        itemImage.rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
        itemImage.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
        itemImage.rectTransform.sizeDelta = (transform as RectTransform).sizeDelta;

        buttonLift.Insert(0, itemImage.rectTransform.DOLocalMove(new Vector3(xPos, yPos, 0), timeToMove).SetEase(Ease.OutQuad));

        float squishSqashTime = 0.1f;
        // With these values the bounce-in takes 0.05 s, after which the squash recovers over 0.1
        // s.
        float bounceInTime = 0.15f - squishSqashTime;
        float squishAmount = 1.25f;

        
        buttonLift.Insert(0,  itemImage.rectTransform.DOScaleY(squishAmount, bounceInTime));
        buttonLift.Insert(bounceInTime,  itemImage.rectTransform.DOScaleY(1f, squishSqashTime));
        // SetParent keeps the world position, so localPosition is where the image starts in
        // animationParent space. The X squash is added only if the horizontal travel exceeds 10
        // units.
        if(Mathf.Abs(itemImage.rectTransform.localPosition.x - xPos) > 10f) {
            buttonLift.Insert(0,  itemImage.rectTransform.DOScaleX(squishAmount, bounceInTime));
            buttonLift.Insert(bounceInTime,  itemImage.rectTransform.DOScaleX(1f, squishSqashTime));
        }
        
        // After arriving, the image bobs 5 units up and down for 500 yoyo loops of 0.35 s, about
        // 175 s unless killed.
        buttonLift.Insert(timeToMove,  itemImage.rectTransform.DOLocalMoveY((yPos + 5f), 0.35f).SetLoops(500, LoopType.Yoyo));

        return timeToMove;
    }

    /// <summary>
    /// The image snaps to its circle position in 0.15 s, then moves linearly to the centre over
    /// timeToCollapse. Axes that started more than 25 units out stretch to 1.5. The return is the
    /// total time, for example 0.15 + 0.5 = 0.65.
    /// </summary>
    public float ButtonCollapseAnimation(int currentEntry, float radius, float radiansOfSeparation, float timeToCollapse) {
        buttonLift?.Kill();
        buttonLift = DOTween.Sequence();

        // These checks use the position before the move tween runs.
        bool squishX = Mathf.Abs(itemImage.rectTransform.localPosition.x) > 25f;
        bool squishY = Mathf.Abs(itemImage.rectTransform.localPosition.y) > 25f;

        float squishInTime = 0.15f;
        float xPos = Mathf.Sin((radiansOfSeparation) * currentEntry) * radius;
        float yPos = Mathf.Cos((radiansOfSeparation) * currentEntry) * radius;

        buttonLift.Insert(0,  itemImage.rectTransform.DOLocalMove(new Vector3(xPos, yPos, 0), squishInTime));
        if(squishX) {buttonLift.Insert(squishInTime, itemImage.rectTransform.DOScaleX(1.5f, timeToCollapse - 0.1f));}
        if(squishY) {buttonLift.Insert(squishInTime, itemImage.rectTransform.DOScaleY(1.5f, timeToCollapse - 0.1f));}

        buttonLift.Insert(squishInTime,  itemImage.rectTransform.DOLocalMove(Vector3.zero, timeToCollapse).SetEase(Ease.Linear));
        
        return squishInTime + timeToCollapse;
    }

    /// <summary>
    /// Lifting rises to 75 in 0.5 s, then settles to 65 in 0.15 s and returns 0.65. Lowering
    /// returns to 0 and returns 0.5.
    /// </summary>
    public float LiftButton(bool liftUp = true) {
        float timeToLift = 0.5f;
        float timeToCollapseAgain = 0.15f;
        
        buttonLift?.Kill();
        buttonLift = DOTween.Sequence();

        if(!liftUp) {
            float normalLiftTime = 0.5f; 
            buttonLift.Append(itemImage.transform.DOLocalMoveY(0, normalLiftTime));
            return normalLiftTime;
        }

        buttonLift.Append(itemImage.transform.DOLocalMoveY(75, timeToLift))
        .Append(itemImage.transform.DOLocalMoveY(65, timeToCollapseAgain)); 

        return timeToLift + timeToCollapseAgain;
    }

    /// <summary>
    /// The overlay is shown only for a positive quantity, but the text is always written, so 0
    /// shows "0" on a hidden overlay.
    /// </summary>
    public void UpdateSelectedDelivery(int quantity) {
        selectedForDelivery.SetActive(quantity > 0);
        quantitySelectedForDelivery.text = quantity.ToString() ?? "";
    }

    private int lastCheckedQuantity;

    /// <summary>
    /// Shared by every button: it is set elsewhere and cleared by the next OnSelect that passes the
    /// setup check.
    /// </summary>
    public static bool IsQuickSwapping = false;

}
