/*
 * Shows the items linked to a repairable object in a floating panel that follows a world
 * transform. ShowWindow stores the items, status and anchor, then builds the rows. LateUpdate
 * moves the panel to the anchor's screen position each frame and rebuilds the rows when the
 * dialogue language changes. HideWindow only hides the panel for the anchor that opened it.
 */
using PixelCrushers.DialogueSystem;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class RepairableItemWindow : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private GameObject itemSlotPrefab;
    [SerializeField] private Transform slotParent;

    [SerializeField] private Vector3 offset;

    [Space]
    [SerializeField] private FMODUnity.EventReference OnOpenSFX;

    private Transform locatedAbove;

    private string lastLanguage;

    /// <summary>
    /// Kept so that a language change can rebuild the rows without the caller passing the items
    /// again.
    /// </summary>
    private List<ItemQuantityCombo> lastItems;
    private IRepairable.RepairStatus lastStatus;

    private void LateUpdate()
    {
        if(locatedAbove != null)
        {
            // The offset is added in world space before projection, so it moves with the world
            // object rather than in pixels.
            transform.position = Camera.main.WorldToScreenPoint(locatedAbove.position + offset);
        }

        // Rebuilding the rows refreshes the localized title and slot texts.
        if (lastLanguage != Localization.Language)
        {
            SetWindow();
        }
    }

    public void ShowWindow(List<ItemQuantityCombo> items, IRepairable.RepairStatus status, Transform above)
    {
        locatedAbove = above;
        lastItems = items;
        lastStatus = status;
        SetWindow();
        gameObject.SetActive(true);

        if(!OnOpenSFX.IsNull)
            FMODUnity.RuntimeManager.PlayOneShot(OnOpenSFX);
    }

    private void SetWindow()
    {
        foreach(Transform o in slotParent)
        {
            Destroy(o.gameObject);
        }

        // The current language is recorded so LateUpdate rebuilds only once per language change.
        lastLanguage = Localization.Language;
        title.text = DialogueManager.GetLocalizedText("Repairable_Item_Window_Title");
        foreach (ItemQuantityCombo item in lastItems)
        {
            GameObject g = Instantiate(itemSlotPrefab, slotParent);
            g.GetComponent<RepairableItemSlot>().SetSlot(item, lastStatus);
        }
    }

    public void HideWindow(Transform above)
    {
        // A hide request from another object is ignored, so one repairable leaving range does not
        // close a panel opened by another.
        if (locatedAbove != above)
            return;

        gameObject.SetActive(false);
    }
}
