using UnityEngine;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;
using PixelCrushers;
using FMODUnity;

public class MerchantUI : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI noItemText;
    [SerializeField] GameObject merchantButtonPrefab;
    public Transform itemsParent;

    [SerializeField] Transform topBoundary, bottomBoundary;
    [SerializeField] GameObject topScrollArrow, bottomScrollArrow;

    private ScrollRect scrollRect;

    private Merchant linkedMerchant;

    public void Open(Merchant merchant)
    {
        if (scrollRect == null)
            scrollRect = GetComponentInChildren<ScrollRect>(true); // the window is still closed here


        linkedMerchant = merchant;
        noItemText.text = DialogueManager.GetLocalizedText("No_Items_Text");

        foreach (var item in merchant.ItemsInStock)
        {
            AddItemToUI(item);
        }

        gameObject.SetActive(true);
    }
    public void Close()
    {
        foreach (Transform child in itemsParent)
        {
            Destroy(child.gameObject);
        }

        gameObject.SetActive(false);
    }

    private void LateUpdate()
    {
        // Arrows hide with no entries. The top arrow shows once the content has scrolled from
        // zero, and the bottom arrow shows while the last entry sits below the bottom boundary.
        if (itemsParent.childCount == 0)
        {
            topScrollArrow.gameObject.SetActive(false);
            bottomScrollArrow.gameObject.SetActive(false);
        }
        else
        {
            topScrollArrow.gameObject.SetActive(scrollRect.content.anchoredPosition != Vector2.zero);
            bottomScrollArrow.gameObject.SetActive(itemsParent.GetChild(itemsParent.childCount - 1).position.y < bottomBoundary.position.y);

        }

        noItemText.gameObject.SetActive(linkedMerchant.ItemsInStock.Count == 0);
    }

    public void AddItemToUI(ItemObject item)
    {
        var merchantButton = Instantiate(merchantButtonPrefab, itemsParent);

        merchantButton.GetComponent<UnlimitedItemButton>().SetButton(item);

        var wti = merchantButton.GetComponent<WTIHScroll>();
        wti.SetScrollToMe(1, scrollRect, new Vector3[] { topBoundary.position, bottomBoundary.position });
        // Only the first entry added gets clipY set.
        wti.clipY = itemsParent.childCount == 1;
    }

    /// <summary>
    /// Returns an unlimited item button from a merchant's ui that has the specified item or returns null if not found
    /// </summary>
    /// <param name="item">Item to look for</param>
    public UnlimitedItemButton GetMerchantButton(Item item)
    {
        foreach (Transform child in itemsParent)
        {
            var itemButton = child.GetComponent<UnlimitedItemButton>();
            if (itemButton.LinkedItem.itemSO == item)
                return itemButton;
        }

        return null;
    }

    public static void BuyItem(UnlimitedItemButton unlimitedItemButton)
    {
        //KEEP IN MIND THAT BUY MEANS "THE PLAYER BUYS", NOT THE SYSTEM. BUY ITEM = THE PLAYER IS BUYING SOMETHING
        UnityEvent onChoose = new UnityEvent();

        onChoose.AddListener(() =>
        {
            //Get completed quantity
            int confirmed = UIManager.Instance.CurrentQuantitySelector.CurrentQuantity;

            //Check if player has enough coins to buy the items
            bool notEnoughMoney = GameManager.Instance.PlayerInventory.CoinAmount < unlimitedItemButton.LinkedItem.itemSO.GetPrice(unlimitedItemButton.LinkedItem.enchanted) * confirmed;

            RuntimeManager.PlayOneShot(notEnoughMoney ? "event:/UI/Store/Store Not Enough Money Purchase" : "event:/UI/Store/Store Purchase");

            //If the player doesn't have enough coins, shake the amount slider and don't take the action.
            if (notEnoughMoney)
            {
                UIManager.Instance.CurrentQuantitySelector.ShakeWindow();
                return;
            }

            // The purchase sound has already played before TransferItemToPlayer's space check,
            // which can still abort.
            TransferItemToPlayer(unlimitedItemButton, confirmed);
        });

        UIManager.Instance.ItemQuantitySelector.ShowWindow(
            unlimitedItemButton.LinkedItem.itemSO.objectName,
            unlimitedItemButton.LinkedItem.stackQuantity,
            unlimitedItemButton.LinkedItem.itemSO.GetPrice(unlimitedItemButton.LinkedItem.enchanted),
             onChoose,
             unlimitedItemButton.LinkedItem.itemSO.artwork);
    }
    /// <summary>
    /// Transfers the item in an unlimitedItemButton to the player's storage inventory
    /// </summary>
    /// <param name="button">Button to extract item from</param>
    /// <param name="quantity">Quantity of item to extract</param>
    public static void TransferItemToPlayer(UnlimitedItemButton button, int quantity = 1)
    {
        //Checks if the player has space in his inventory to add an item
        if (!GameManager.Instance.PlayerInventory.CheckInventoryForSpace(button.LinkedItem.itemSO, quantity))
            return;

        int price = button.LinkedItem.itemSO.GetPrice(button.LinkedItem.enchanted);

        //Changes gold amount and updates coin text
        GameManager.Instance.PlayerInventory.ChangeCoinAmount(-price * quantity, true, true);

        button.LinkedItem.stackQuantity -= quantity;
        button.UpdateButton();

        //Remove from merchant inventory if all bought.
        if (button.LinkedItem.stackQuantity <= 0)
        {
            // On sell-out the stock entry is removed and the button destroyed. LinkedItem is still
            // read below, so it must be kept in a local reference.
            UIManager.Instance.StorageUI.InteractingWithMerchant.ItemsInStock.Remove(button.LinkedItem);
            Destroy(button.gameObject);
        }

        //Add item to player inventory
        GameManager.Instance.PlayerInventory.AddItemToPlayerInventory(button.LinkedItem.itemSO, quantity, 0, -1);
        MessageSystem.SendMessage(GameManager.Instance, quantity + "",button.LinkedItem.itemSO.name);
        UIManager.Instance.StorageUI.PlayerInventory.ResetUI();
    }

    public static void SellItem(ItemButton itemButton)
    {
        UnityEvent onChoose = new UnityEvent();

        onChoose.AddListener(() =>
        {
            TransferItemToMerchant(itemButton, UIManager.Instance.CurrentQuantitySelector.CurrentQuantity);
        });

        int price = itemButton.LinkedItem.itemSO.GetPrice(itemButton.LinkedItem.enchanted);

        UIManager.Instance.ItemQuantitySelector.ShowWindow(
            itemButton.LinkedItem.itemSO.objectName,
            itemButton.LinkedItem.stackQuantity, price,
             onChoose,
             itemButton.LinkedItem.itemSO.artwork);
    }
    /// <summary>
    /// Transfers the item in product to the merchant's storage inventory
    /// </summary>
    /// <param name="button">Button to extract item from</param>
    /// <param name="quantity">Quantity of item to extract</param>
    public static void TransferItemToMerchant(ItemButton button, int quantity=1)
    {
        RuntimeManager.PlayOneShot("event:/UI/Store/Store Sell");

        //Sell the item for the set price
        int price = quantity * button.LinkedItem.itemSO.GetPrice(button.LinkedItem.enchanted);

        //Adds a % to the item in quality 
        if(button.LinkedItem.qualityIndex != 0)
        {
            // Each quality step adds 25%. Example: 3 items at price 10 with quality 1 gives 30 + 8
            // (7.5 rounded) = 38; quality -1 gives 22 (-7.5 rounded to -8).
            price += Mathf.RoundToInt(price * button.LinkedItem.qualityIndex * 0.25f);
        }

        //Adds coins to player and updates text
        GameManager.Instance.PlayerInventory.ChangeCoinAmount(price, true, true);

        button.LinkedItem.stackQuantity -= quantity;
        button.UpdateButton();

        if(button.LinkedItem.stackQuantity <= 0)
        {
            // The player's item is read again below after removal, so its asset reference must
            // stay valid.
            StorageManager.RemoveItem(button);
        }

        var merchantItems = UIManager.Instance.StorageUI.InteractingWithMerchant.ItemsInStock;
        var merchantUI = UIManager.Instance.StorageUI.MerchantUI;

        //Add item to merchant list for sale
        var mButton = merchantUI.GetMerchantButton(button.LinkedItem.itemSO);

        // The match is by asset only. Items added to the merchant stack are created at quality 0
        // and unenchanted, dropping the sold item's quality and enchantment.
        if (mButton != null)
        {
            mButton.LinkedItem.stackQuantity += quantity;
            mButton.UpdateButton();
        }
        else
        {
            var newItem = new ItemObject(button.LinkedItem.itemSO, quantity);
            merchantItems.Add(newItem);
            merchantUI.AddItemToUI(newItem);

        }
    }

    //Checks if the player item is accepted in the current active merchant
    public static bool CanSell(ItemButton button)
    {
        // Items priced 0 are never sellable, and merchants only accept their listed item types.
        return button.LinkedItem.itemSO.GetPrice(button.LinkedItem.enchanted) != 0 &&
            UIManager.Instance.StorageUI.InteractingWithMerchant.AcceptingForSale.Contains(button.LinkedItem.itemSO.itemType);
    }
}
