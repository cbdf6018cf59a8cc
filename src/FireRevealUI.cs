/*
 * Plays the reveal for an item coming out of the fire and, on the already-discovered path, puts it
 * in the player's inventory at the end. ShowItem resets both panels, loads the artwork and name,
 * plays a sound and after a delay invokes one of two paths by method name. New items grow in with
 * background and glow, are then marked Discovered, and end with input re-enabled and the close
 * button selected. Already discovered items pop in, then AnimateAlert shows a plus sign and
 * shrinks the panel away before FinishReveal adds the item, hides the panel and refreshes the
 * active station when it derives from InventoryBasedStationUI.
 */
using DG.Tweening;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static CraftingManager;

public class FireRevealUI : MonoBehaviour {
    [Header("Tween New Item Animation Settings")]
    [SerializeField] private float durationOfNewItemImageTween = 1;

    [SerializeField] private float timeToStartTweeningNewItemBackground = 0.25f;
    [SerializeField] private float durationOfNewItemBackgroundTween = 1f;

    [SerializeField] private float timeToStartTweeningNewItemGlow = 0.9f;
    [SerializeField] private float durationOfNewItemGlowTween = 1f;

    [Header("Tween New Item Animation Settings")]
    [SerializeField] private float timeBeforeDiscoveredItemTweenStarts = 0.3f;

    [SerializeField] private float durationOfDiscoveredItemImageTween = 1;

    [SerializeField] private float timeToStartTweeningDiscoveredItemGlow = 0.9f;
    [SerializeField] private float durationOfDiscoveredItemGlowTween = 1f;

    [SerializeField] private float durationOfAppearingPlusSign = 0.5f;
    [SerializeField] private float durationOfDisappearingAlert = 0.5f;
    [SerializeField] private float durationOfDisappearingGlow = 0.5f;

    [Header("New Item")]
    [SerializeField] private CanvasGroup newItemWindow;
    [SerializeField] private Image newItemGlow;
    [SerializeField] private Image newItemImage;
    [SerializeField] private TextMeshProUGUI newItemName;
    [SerializeField] private Button closeWindowButton;

    [Header("Already Discovered")]
    [SerializeField] private CanvasGroup discoveredItemWindow;
    [SerializeField] private Image discoveredItemGlow;
    [SerializeField] private Image discoveredItemImage;
    [SerializeField] private TextMeshProUGUI plusSign;

    /// <summary>
    /// Kept so a new ShowItem can finish any running reveal before starting another.
    /// </summary>
    private Sequence revealSequence;
    private Sequence alertSequence;

    /// <summary>
    /// Item being revealed; read again by the completion callbacks and by FinishReveal.
    /// </summary>
    private ItemObject itemShowing;

    public void ShowItem(ItemObject itemToShow) { 
        // Kill(true) completes the old sequences before killing them, so their completion
        // callbacks still run for the previous item.
        if (revealSequence != null) {
            revealSequence.Kill(true);
        }
        if (alertSequence != null) {
            alertSequence.Kill(true);
        }

        EventSystem.current.SetSelectedGameObject(null);

        // The FMOD parameter receives 0 for already-discovered items and 1 for new ones.
        PlayFireRevealSFX(itemToShow.itemSO.Discovered ? 0 : 1);

        newItemWindow.gameObject.SetActive(false);
        discoveredItemWindow.gameObject.SetActive(false);

        // The plus sign starts fully transparent; only the discovered path fades it in.
        plusSign.color = new Color(plusSign.color.r, plusSign.color.g, plusSign.color.b, 0);

        newItemImage.sprite = discoveredItemImage.sprite = itemToShow.itemSO.artwork;
        newItemName.text = itemToShow.itemSO.objectName;

        gameObject.SetActive(true);

        itemShowing = itemToShow;

        // Both paths wait timeBeforeDiscoveredItemTweenStarts (0.3 s by default) in scaled time;
        // Invoke finds the methods by name, so renaming them breaks the reveal.
        Invoke(itemToShow.itemSO.Discovered ? "RevealItem" : "RevealNewItem", timeBeforeDiscoveredItemTweenStarts);
    }

    /// <summary>
    /// With the defaults the image scales 0 to 1.2 over 1 s and settles to 1 by 1.15 s, the window
    /// fades in over 0 to 1 s and scales over 0.25 to 1.25 s, and the glow scales over 0.9 to 1.9
    /// s, so the sequence lasts 1.9 s.
    /// </summary>
    private void RevealNewItem() {
        newItemWindow.alpha = 0;
        newItemGlow.transform.localScale = newItemWindow.transform.localScale = newItemImage.transform.localScale = Vector3.zero;
        newItemWindow.gameObject.SetActive(true);

        revealSequence = DOTween.Sequence();

        revealSequence
            .Append(newItemImage.transform.DOScale(1.2f, durationOfNewItemImageTween))
            .Append(newItemImage.transform.DOScale(1f, 0.15f))

            .Insert(0, newItemWindow.DOFade(1, durationOfNewItemImageTween))

            .Insert(timeToStartTweeningNewItemBackground, newItemWindow.transform.DOScale(1, durationOfNewItemBackgroundTween))
            .Insert(timeToStartTweeningNewItemGlow, newItemGlow.transform.DOScale(1, durationOfNewItemGlowTween))

        .OnComplete(() =>
        {
            // The item is marked discovered only once the animation has finished; this path does
            // not call FinishReveal itself.
            itemShowing.itemSO.Discovered = true;
            GameManager.Instance.InputHandler.ActivateInput();
            EventSystem.current.SetSelectedGameObject(closeWindowButton.gameObject);
        });
    }

    /// <summary>
    /// The window appears at full size at once; the image pops to 1.2 and back to 1 by 1.15 s while
    /// the glow scales and fades in from 0.9 s to 1.9 s, then AnimateAlert takes over.
    /// </summary>
    private void RevealItem() {
        discoveredItemGlow.transform.localScale = discoveredItemImage.transform.localScale = Vector3.zero;
        discoveredItemWindow.gameObject.SetActive(true);

        discoveredItemWindow.alpha = 1;
        discoveredItemWindow.transform.localScale = Vector3.one;

        revealSequence = DOTween.Sequence();

        revealSequence
            .Append(discoveredItemImage.transform.DOScale(1.2f, durationOfDiscoveredItemImageTween))
            .Append(discoveredItemImage.transform.DOScale(1f, 0.15f))

            .Insert(timeToStartTweeningDiscoveredItemGlow, discoveredItemGlow.transform.DOScale(1, durationOfDiscoveredItemGlowTween))

            .Insert(timeToStartTweeningDiscoveredItemGlow, discoveredItemGlow.DOFade(1, durationOfDiscoveredItemGlowTween))
            .OnComplete(AnimateAlert);
    }

    /// <summary>
    /// With the defaults the plus sign fades in and the glow fades out over the first 0.5 s, then
    /// the window fades and shrinks to nothing over the next 0.5 s before FinishReveal runs.
    /// </summary>
    private void AnimateAlert() {
        if (alertSequence != null) {
            alertSequence.Kill(true);
        }

        alertSequence = DOTween.Sequence();

        alertSequence
            .Append(plusSign.DOFade(1f, durationOfAppearingPlusSign))

            .Insert(0, discoveredItemGlow.DOFade(0, durationOfDisappearingGlow))
            .Insert(durationOfDisappearingGlow, discoveredItemWindow.DOFade(0, durationOfDisappearingAlert))
            .Insert(durationOfDisappearingGlow, discoveredItemWindow.transform.DOScale(0, durationOfDisappearingAlert))
            .OnComplete(FinishReveal);
    }

    /// <summary>
    /// Re-enables input, adds the revealed item with its own quality and enchantment and a
    /// durability of -1, then hides the panel and clears the selection.
    /// </summary>
    public void FinishReveal() {
        GameManager.Instance.InputHandler.ActivateInput();

        GameManager.Instance.PlayerInventory.AddItemToPlayerInventory(itemShowing.itemSO, itemShowing.stackQuantity, itemShowing.qualityIndex, -1, itemShowing.enchanted, true);

        gameObject.SetActive(false);

        EventSystem.current.SetSelectedGameObject(null);

        CraftingStationUI activeStation = UIManager.Instance.CraftingUI.ActiveStationUI;
        // An active station deriving from InventoryBasedStationUI gets its grid buttons reloaded
        // and its background faded over 0.25 s.
        if (activeStation != null && activeStation.GetType().IsSubclassOf(typeof(InventoryBasedStationUI))) {
            AssemblyStationUI assemblyStation = activeStation as AssemblyStationUI;
            assemblyStation.ReloadGridButtons(true);
            assemblyStation.FadeAnimationBackground(0.25f);
        }
    }

    /// <summary>
    /// Creates, starts and releases a one-shot FMOD instance; releasing right away lets FMOD free
    /// it once playback ends.
    /// </summary>
    private void PlayFireRevealSFX(int discovered) {
        FMOD.Studio.EventInstance sfx = RuntimeManager.CreateInstance("event:/UI/Craft/Fire Reveal Animation");
        sfx.setParameterByName("IsDiscovered", discovered);
        sfx.start();
        sfx.release();
    }
}
