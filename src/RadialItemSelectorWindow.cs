/*
 * Lets the player pick an inventory item from a ring of buttons and then runs a caller-supplied
 * UnityEvent. Each OpenRadialMenu overload filters the inventory into itemsToShow and stores the
 * action, then calls OpenUI. OpenUI either raises a missing-item alert or builds one
 * RadialMenuEntry per item, wires ring navigation between them and tweens them outward from the
 * centre. CloseUI restores the selection saved at open, pulls the entries back to the centre,
 * destroys them and clears the list so the next open starts empty.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RadialItemSelectorWindow : SimpleUIWindow
{
    [SerializeField] private float blackFadeAmount = 0.3f;

    [SerializeField] private Image entryParent;
    [SerializeField] private GameObject entryPrefab;

    [Space]
    [SerializeField] private float radius;
    [Space]
    [SerializeField] private float arrangeEntryTweenTime = 0.3f;

    [Space]
    [SerializeField] private EventReference OnSelectedSFX;
    [Space]
    [SerializeField] private EventReference onHighlightedSFX;

    /// <summary>
    /// Filled by an OpenRadialMenu overload before OpenUI runs; a null element stands for an empty
    /// choice.
    /// </summary>
    private List<ItemObject> itemsToShow;
    private List<RadialMenuEntry> entries;

    /// <summary>
    /// Used only to build the missing-item alert text when nothing matches.
    /// </summary>
    private Item.ItemType itemType;

    /// <summary>
    /// Saved in OpenUI and reselected in CloseUI, so focus returns to wherever it was before the
    /// menu opened.
    /// </summary>
    private GameObject previouslySelectedObject;

    private UnityEvent actionOnConfirm;

    /// <summary>
    /// One shared fade tween for the dark backdrop; each open or close kills the running one before
    /// starting its own.
    /// </summary>
    private Sequence entryFadeAnimation;

    public EventReference OnHighlightedSFX => onHighlightedSFX;

    public void OpenRadialMenu(Item.ItemType itemType, bool onlyEnchantedItems, UnityEvent action)
    {
        this.itemType = itemType;
        // Keeps inventory items of the requested type; with onlyEnchantedItems they must also be
        // enchanted.
        itemsToShow = GameManager.Instance.PlayerInventory.ItemsInInventory.Where(x =>
        {
            if (!onlyEnchantedItems)
            {
                return x.itemSO.itemType == itemType;
            }
            return x.itemSO.itemType == itemType && x.enchanted;
        }).ToList();

        actionOnConfirm = action;

        OpenUI();
    }

    public void OpenRadialMenu(string[] itemsAuthorized, UnityEvent action)
    {
        itemsToShow = GameManager.Instance.PlayerInventory.ItemsInInventory.Where(x =>
        {
            // An item matches when its asset name contains any authorized substring, unless the
            // name also contains "Misc_Weapon".
            foreach (string c in itemsAuthorized)
            {
                if(x.itemSO.name.Contains(c) && !x.itemSO.name.Contains("Misc_Weapon"))
                {
                    return true;
                }
            }
            return false;
        }).ToList();

        // With no match the menu never opens and the action runs at once.
        if(itemsToShow.Count <= 0)
        {
            action?.Invoke();
            return;
        }
        // The leading null becomes an entry showing the empty-slot sprite, so this menu also
        // offers a choice of no item.
        itemsToShow.Insert(0, null);
        actionOnConfirm = action;
        OpenUI();
    }

    public void OpenRadialMenu(Item[] appropriateItems,bool onlyEnchantedItems, UnityEvent action)
    {
        // Needs at least one element, since the type for the alert comes from the first item.
        itemType = appropriateItems[0].itemType;
        itemsToShow = GameManager.Instance.PlayerInventory.ItemsInInventory.Where(x =>
        {
            if (!onlyEnchantedItems)
            {
                return appropriateItems.Contains(x.itemSO);
            }
            return x.enchanted && appropriateItems.Contains(x.itemSO);
        }).ToList();

        actionOnConfirm = action;

        OpenUI();
    }

    public override void OpenUI()
    {
        // Kill(true) finishes the previous fade before the new fade starts.
        entryFadeAnimation?.Kill(true);
        entryFadeAnimation = DOTween.Sequence();

        entryFadeAnimation.Append(entryParent.DOFade(blackFadeAmount, 0.5f));

        previouslySelectedObject = EventSystem.current.currentSelectedGameObject;

        entries ??= new List<RadialMenuEntry>();

        // With nothing to show, the window is not opened through base.OpenUI; only an alert
        // appears.
        if(itemsToShow.Count == 0)
        {
            string itemText = PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText(itemType.ToString() + "_Text");

            // If the lookup returns the key itself, that type has no text, and the generic item
            // text is used instead.
            if(itemText == itemType.ToString() + "_Text")
            {
                itemText = PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText("DEFAULT_ITEM_Text");
            }

            string actualAlert = PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText("Missing_Item_Text").Replace(
                "{TYPE}", PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText(itemText));

            WorldUIManager.Instance.AddAlertToShow(actualAlert, null, Alert.AlertType.ERROR);

            return;
        }

        foreach (ItemObject i in itemsToShow)
        {
            GameObject g = Instantiate(entryPrefab, entryParent.transform);
            // The number is the list count before this entry is added, so names run "Entry 0",
            // "Entry 1" and onward.
            g.name = "Entry " + entries.Count.ToString();
            RadialMenuEntry entry = g.GetComponent<RadialMenuEntry>();

            entry.SetEntry(this, i);

            entries.Add(entry);

            // The lambda captures this iteration's item, so each button plays its own sound label;
            // the null entry uses the RESOURCE label.
            entry.RadialButton.onClick.AddListener(() =>
            {
                PlaySFX(i == null ? Item.ItemType.RESOURCE : i.itemSO.itemType);
                actionOnConfirm?.Invoke();
            });
            
        }

        // Navigation is set before the entries move, and base.OpenUI runs last.
        SetNavigationForEntries();
        ArrangeEntries();
        base.OpenUI();
    }

    public override void CloseUI()
    {
        // Unlike OpenUI, this kill does not complete the running fade; the fade out starts from
        // the current alpha.
        entryFadeAnimation?.Kill();
        entryFadeAnimation = DOTween.Sequence();

        // The window is deactivated only when the fade reaches zero, not at once.
        entryFadeAnimation.Append(entryParent.DOFade(0, 0.5f)).OnComplete(() => { base.gameObject.SetActive(false); });

        base.CloseUI();

        EventSystem.current.SetSelectedGameObject(previouslySelectedObject);

        if (entries == null)
            return;
        foreach (RadialMenuEntry entry in entries)
        {
            RectTransform rt = entry.GetComponent<RectTransform>();
            GameObject g = entry.gameObject;

            rt.DOScale(Vector3.one, arrangeEntryTweenTime).SetEase(Ease.OutQuad);
            // Each entry shrinks back to the centre and is destroyed when its own tween finishes.
            rt.DOAnchorPos(Vector2.zero, arrangeEntryTweenTime).SetEase(Ease.OutQuad).OnComplete(() => { Destroy(g); });
        }

        // The list is emptied at once while the old objects are still animating out, so a reopen
        // builds fresh entries.
        entries.Clear();

    }

    /// <summary>
    /// Links the buttons in a ring: next is i+1 and previous is i-1, each wrapping around. Which of
    /// them the arrow keys pick depends on the entry's place on the circle. For 8 entries,
    /// halfIndex is 4 and the quarter bounds are 2 and 6. Entry 1 gets up = 0, right = 2, down = 2
    /// and left = 0. Entry 5 is past the half and between the bounds, so up = 6, down = 4, right =
    /// 4 and left = 6.
    /// </summary>
    private void SetNavigationForEntries()
    {
        int halfIndex = entries.Count / 2;
        int firstQuadrantEndPoint = entries.Count / 4;
        int secondQuardantEndPoint = 3 * entries.Count / 4;

        for (int i = 0; i < entries.Count; i++)
        {
            int previousIndex = i - 1;

            if (previousIndex < 0)
            {
                previousIndex = entries.Count - 1;
            }

            Selectable nextSelectable = entries[(i + 1)%entries.Count].RadialButton;
            Selectable previousSelectable = entries[(previousIndex)].RadialButton;


            bool belowHalfPoint = i > halfIndex;

            bool isInThirdSection = i > firstQuadrantEndPoint && !(i > secondQuardantEndPoint);

            Navigation navigation = new()
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = belowHalfPoint ? nextSelectable : previousSelectable,
                selectOnRight = isInThirdSection ? previousSelectable : nextSelectable,
                selectOnDown = belowHalfPoint ? previousSelectable : nextSelectable,
                selectOnLeft = isInThirdSection ? nextSelectable : previousSelectable
            };

            entries[i].RadialButton.navigation = navigation;
        }
    }

    private void ArrangeEntries()
    {
        // Needs a non-empty list; OpenUI returns before this point when there are no items.
        float angle = Mathf.PI * 2f / entries.Count;

        // The radius grows with the entry count and stays between 110 and 300. For example, radius
        // 320 with 8 entries gives 160.
        float radInPixels = Mathf.Clamp(radius * entries.Count / 16f, 110, 300);

        for (int i = 0; i < entries.Count; i++)
        {
            // With x from sine and y from cosine, entry 0 sits straight above the centre and later
            // entries go clockwise.
            float x = Mathf.Sin(angle * i) * radInPixels;
            float y = Mathf.Cos(angle * i) * radInPixels;

            RectTransform rt = entries[i].GetComponent<RectTransform>();

            rt.localScale = Vector3.zero;

            Sequence sequence = DOTween.Sequence();

            // Each entry starts 0.05 s after the one before, so the ring unfolds in order.
            sequence.Insert(0, rt.DOScale(Vector3.one, arrangeEntryTweenTime).SetEase(Ease.OutQuad).SetDelay(0.05f * i));
            sequence.Insert(0, rt.DOAnchorPos(new Vector2(x, y), arrangeEntryTweenTime).SetEase(Ease.OutQuad).SetDelay(0.05f * i));

            // Entry 0 has no delay, so its sequence finishes first; it then becomes the selected
            // object, which gives controller input a starting point.
            if (i == 0)
            {
                sequence.OnComplete(() =>
                {
                    EventSystem.current.SetSelectedGameObject(entries[0].gameObject);
                });
            }
        }
    }

    private void PlaySFX(Item.ItemType itemType)
    {
        EventInstance SFX = RuntimeManager.CreateInstance(OnSelectedSFX);

        RuntimeManager.AttachInstanceToGameObject(SFX, transform, false);

        // The FMOD label chosen is the item type's enum name.
        SFX.setParameterByNameWithLabel("RadialTool", itemType.ToString());

        SFX.start();
        // Release right after start lets FMOD free the instance once the sound has finished
        // playing.
        SFX.release();

    }

    /// <summary>
    /// Left empty; the closing fade runs in CloseUI instead.
    /// </summary>
    protected override void CloseAnimation()
    {
    }
}
