/*
 * Shows the name, description, price, donation state and durability of a selected item in a
 * storage or merchant screen. UpdateInfoPlate fills in the texts and switches the window on, and
 * LateUpdate then decides each frame whether it may stay visible.
 */
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class InfoDetailsWindow : MonoBehaviour
{
    public static List<InfoDetailsWindow> windows;
    [SerializeField] private float secondsBeforeShowing;
    [SerializeField] private TextMeshProUGUI itemName, description, coins;
    [SerializeField] private Transform durabilityBar;
    [SerializeField] private GameObject extraInfoParent;
    [SerializeField] private TextMeshProUGUI notTradableText;
    [SerializeField] private TextMeshProUGUI hasBeenDonatedText;

    private StorageManager linkedStorage;
    public static GameObject LastSelectedItemButton;

    public float TimeBeforeShowing { get { return secondsBeforeShowing; } }

    private void OnEnable()
    {
        // Found again on every activation from the nearest StorageManager up the hierarchy.
        linkedStorage = GetComponentInParent<StorageManager>();
    }

    private void LateUpdate()
    {
        // The window stays on only while an item button is selected and there is either a merchant
        // conversation or a last-used storage that is this window's own or UNLIMITED. Unity skips
        // LateUpdate on inactive objects, so once hidden, the window depends on UpdateInfoPlate to
        // show it again.
        bool storageObject = StorageUI.LastStorage != null && (StorageUI.LastStorage == linkedStorage || StorageUI.LastStorage.storageType == StorageManager.StorageType.UNLIMITED);
        gameObject.SetActive(LastSelectedItemButton != null && (UIManager.Instance.StorageUI.InteractingWithMerchant != null || storageObject));
    }

    public void UpdateInfoPlate(ItemObject item)
    {
        itemName.text = item.itemSO.objectName;
        string desc = item.itemSO.description;
        int rPrice = item.itemSO.GetPrice(item.enchanted);
        // The {coinAmount} placeholder is replaced with the price, including any enchanted markup.
        if (desc.Contains("{coinAmount}"))
            desc = desc.Replace("{coinAmount}", rPrice.ToString());
        description.text = desc;
        notTradableText.text = PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText("Not_Tradable_Text");
        // A price of 0 or less marks the item as not tradable: the coin group is hidden and the
        // extra info area is shown.
        notTradableText.gameObject.SetActive(rPrice <= 0);
        coins.transform.parent.gameObject.SetActive(rPrice > 0);
        coins.text = rPrice.ToString();
        hasBeenDonatedText.text = PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText("Has_Been_Donated_Text");
        hasBeenDonatedText.transform.parent.gameObject.SetActive(item.itemSO.donatedToCollector);
        extraInfoParent.SetActive(item.itemSO.donatedToCollector || !(rPrice > 0));

        durabilityBar.gameObject.SetActive(item.itemSO.IsDurabilityCentric());
        // Turns on the first index children of the bar; an item at full durability gives 5.
        int index = Mathf.RoundToInt(item.durability / item.maxDurability * 5);
        for (int i = 0; i < durabilityBar.childCount; i++)
        {
            durabilityBar.GetChild(i).gameObject.SetActive(i < index);
        }

        if (!gameObject.activeInHierarchy)
        {
            gameObject.SetActive(true);
        }
    }
}
