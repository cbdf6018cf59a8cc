/*
 * Shows the construction panel for the building zone linked to the last interacted
 * ConstructionSign. The panel has perk selection, a perk description and a start button gated by
 * the player's energy. OpenUI resolves the zone and calls InitUI, which calls SetUI, and disabling
 * the window destroys the cost slots and perk entries.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using PixelCrushers.DialogueSystem;
using FMODUnity;

public class ConstructionUI : SimpleUIWindow
{
    [Header("UI Elements")]
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] protected Image buildingImage;

    [Header("Cost")]
    [SerializeField] protected Transform itemSlotParent;
    [SerializeField] protected GameObject itemSlotPrefab;
    [SerializeField] protected TextMeshProUGUI noItemsText;

    [Header("Perks")]
    [SerializeField] protected Transform perksParent;
    [SerializeField] protected GameObject perkPrefab;
    [SerializeField] protected TextMeshProUGUI perkDescription;

    [Header("Buttons")]
    [SerializeField] protected CanvasGroup startButton;
    [SerializeField] protected TextMeshProUGUI startLabel;
    [SerializeField] protected TextMeshProUGUI energyLabel;
    /// <summary>
    /// Energy cost shown on the start button. The player needs strictly more current energy than
    /// this for the button to be enabled.
    /// </summary>
    [SerializeField] protected float energyToSpend;

    [Space]
    public Color RedColor;

    BuildingZone currentBuildingZone;

    /// <summary>
    /// Perk whose selection marker is shown. SetUI reads it, so it must be set before the window
    /// opens, and ClearUI resets it to null.
    /// </summary>
    public PerkButton lastPerkButtonSelected;

    public override void OpenUI()
    {
        // The last interacted target must carry a ConstructionSign.
        currentBuildingZone = PlayerController.Instance.lastTargetInteracted.GetComponent<ConstructionSign>().LinkedBuildingZone;

        InitUI();

        base.OpenUI();
    }

    protected void InitUI()
    {
        SetUI(currentBuildingZone.BuildingLevel, currentBuildingZone.LinkedBuilding);
    }

    protected void SetUI(int level, Building building)
    {
        // Set Start/Construct button
        bool canStart = true;

        lastPerkButtonSelected.selected.gameObject.SetActive(true);
        perkDescription.text = lastPerkButtonSelected.LinkedPerk.description;
        // With 5 energy and a cost of 5 the button stays disabled, because the check is strictly
        // greater.
        SetStartButton(canStart && GameManager.Instance.PlayerStats.Energy.CurrentEnergy > energyToSpend);

        // Focus goes to the start button when it is enabled, otherwise to the selected perk.
        EventSystem.current.SetSelectedGameObject(startButton.interactable ? startButton.gameObject : lastPerkButtonSelected.gameObject);
    }

    public void OnStart()
    {
    }

    protected override void OnDisable()
    {
        ClearUI();

        base.OnDisable();
    }

    protected void SetStartButton(bool interactable)
    {
        startLabel.text = DialogueManager.GetLocalizedText("Build_Text");
        energyLabel.text = energyToSpend.ToString();

        // For a horizontal scroll bar, it's left > right, since right is not correct
        var horizontalNav = perksParent.GetChild(perksParent.childCount - 1).GetComponent<Selectable>();
        startButton.GetComponent<Button>().navigation = new Navigation
        {
            mode = Navigation.Mode.Explicit,
            selectOnUp = horizontalNav
        };

        // The disabled state is shown by halving the group's alpha.
        startButton.interactable = interactable;
        startButton.alpha = interactable ? 1 : 0.5f;
    }

    /// <summary>
    /// Moves the selection marker from the previous perk to pButton. It shows pButton's description
    /// only when it has a perk, and otherwise leaves the old text.
    /// </summary>
    public void UpdateSelectedPerk(PerkButton pButton)
    {
        // Cycling through available _perks (so that only the selected _perk has an active alpha).
        if (lastPerkButtonSelected != null)
            lastPerkButtonSelected.selected.SetActive(false);

        pButton.selected.SetActive(true);

        if (pButton.LinkedPerk != null)
        {
            perkDescription.text = pButton.LinkedPerk.description;
        }

        lastPerkButtonSelected = pButton;
    }

    protected void ClearUI()
    {
        lastPerkButtonSelected = null;

        // Destroy takes effect at the end of the frame, so these children still count toward
        // childCount until then.
        foreach (Transform item in itemSlotParent) Destroy(item.gameObject);
        foreach (Transform item in perksParent) Destroy(item.gameObject);
    }
}
