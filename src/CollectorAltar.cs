/*
 * Saves and restores collector progress, which is held in static CollectorUI fields, and opens the
 * collector UI when used.
 */
using System.Collections.Generic;
using UnityEngine;
using PixelCrushers.DialogueSystem;
using PixelCrushers;

public class CollectorAltar : Saver, IUsable
{
    private CollectorData c_data = new CollectorData();
    public override string RecordData()
    {
        c_data.totalDonated = CollectorUI.ItemsDonated;
        c_data.rewardsCollected = CollectorUI.TotalRewardsPicked;
        // Encoded as donated names, a dash, then picked reward indices; donated items "Apple" and
        // "Rope" with rewards 0 and 2 give "Apple;Rope;-0;2;".
        c_data.encodedDonations = "";

        foreach (Item item in CollectorUI.ValidItems)
        {
            if (item.donatedToCollector) { c_data.encodedDonations += item.name + ";"; }
        }
        c_data.encodedDonations += "-";
        foreach (int idx in CollectorUI.RewardsPicked)
        {
            c_data.encodedDonations += idx.ToString() + ";";
        }

        return SaveSystem.Serialize(c_data);
    }
    public override void ApplyData(string s)
    {
        var data = SaveSystem.Deserialize<CollectorData>(s, c_data);
        if (data == null) { return; }
        c_data = data;

        CollectorUI.ItemsDonated = c_data.totalDonated;
        CollectorUI.TotalRewardsPicked = c_data.rewardsCollected;
        CollectorUI.RewardsPicked = new List<int>();
        // The valid item list must exist before the donation flags can be restored.
        if (CollectorUI.ValidItems == null || CollectorUI.ValidItems.Count == 0) { CollectorUI.SetValidItems(); }
        if (string.IsNullOrEmpty(c_data.encodedDonations)) { return; }
        var parsedString = c_data.encodedDonations.Split("-");
        var itemsToRetrieve = parsedString[0].Split(";");
        
        foreach (Item item in CollectorUI.ValidItems)
        {
            // Every valid item's flag is rewritten, so items missing from the save become
            // undonated; the empty piece after the last ';' matches no name.
            item.donatedToCollector = System.Array.IndexOf(itemsToRetrieve, item.name) >= 0;
        }

        var savedIndexes = parsedString[1].Split(";");
        foreach (string idx in savedIndexes)
        {
            // Skips the empty piece left after the final ';'.
            if (string.IsNullOrEmpty(idx)) { continue; }
            int index = int.Parse(idx);
            CollectorUI.RewardsPicked.Add(index);
        }
    }

    #region IUsable implementation
    public void OnInteract()
    {
        UIManager.Instance.CollectorUI.OpenUI();
    }

    public bool IsInteractable()
    {
        return true;
    }

    public void OnConfirm(ItemObject withItem = null)
    {
    }

    public void OnCancel()
    {
    }
    #endregion
}
