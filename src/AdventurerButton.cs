/*
 * Drives one adventurer portrait button in the guild screen, keyed by its GameObject name in
 * AdventurerManager.AdventurerInfos. Set must run before any pointer or select event, because it
 * caches the parent UI and the Button and decides between the locked, away-adventuring and
 * available looks. Hovering selects the button, and selection tells the parent which adventurer to
 * paint and scales this button up. LateUpdate scales it back once the parent's selected key moves
 * to another adventurer.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.Universal;
using UnityEngine.Serialization;
using TMPro;
using PixelCrushers.DialogueSystem;
using FMODUnity;
using DG.Tweening;
public class AdventurerButton : MonoBehaviour, IPointerEnterHandler, ISelectHandler
{
    [SerializeField] private Image npcImage;
    [SerializeField] private GameObject blockedParent; //lock + pause screen
    [SerializeField] private Image lockImage;
    [SerializeField] private TextMeshProUGUI adventuringText;
    [Space]
    [SerializeField] private Sprite clockIcon;
    [SerializeField] private Sprite lockIcon;
    [Space]
    [SerializeField] private EquipmentSlot[] availableEquipmentSlots;
    public EquipmentSlot[] AvailableEquipmentSlots { get => availableEquipmentSlots; }

    private bool isAdventuring, isUnlocked;
    private AdventurerGuildUI parentUI;
    private Button button;
    /// <summary>
    /// Records the last requested scale state, so LateUpdate shrinks the button only once instead
    /// of restarting the tween every frame.
    /// </summary>
    private bool blownUp;
    private Sequence blowUpSequence;

    public void Set(AdventurerGuildUI ui)
    {
        parentUI = ui;
        button = GetComponent<Button>();
        // A missing key means locked; the name lookup only runs when the key exists, so locked
        // adventurers never index a missing entry.
        isUnlocked = AdventurerManager.AdventurerInfos.ContainsKey(name);
        isAdventuring = isUnlocked && AdventurerManager.AdventurerInfos[name].Adventuring;
        blockedParent.SetActive(!isUnlocked || isAdventuring);
        lockImage.gameObject.SetActive(!isUnlocked || isAdventuring);
        lockImage.sprite = isAdventuring ? clockIcon : lockIcon;
        if(isUnlocked && isAdventuring)
        {
            Debug.Log(name + " return on day " + AdventurerManager.AdventurerInfos[name].DayToReturn.ToString() + " / current day: "+ GameManager.Instance.DayOfTheWeek.ToString());
            // Days wrap around the week, for example return day 2, current day 5, 7 days per week
            // gives -3 + 7 = 4; a return day equal to today gives 0, which becomes a full 7.
            int returnIn = AdventurerManager.AdventurerInfos[name].DayToReturn - GameManager.Instance.DayOfTheWeek;
            if(returnIn <= 0) 
                returnIn += TimeManager.Instance.daysPerWeek;
            adventuringText.text = $"{returnIn} " + DialogueManager.GetLocalizedText(returnIn > 1 ? "Adventuring_Prompt_Text_Plural" : "Adventuring_Prompt_Text");
        }

        adventuringText.gameObject.SetActive(isAdventuring);

        // Away adventurers stay interactable and only show the clock overlay; only locked ones are
        // disabled and tinted.
        button.interactable = isUnlocked;
        npcImage.color = isUnlocked ? Color.white : parentUI.UnavailableColor;
    }

    /// <summary>
    /// Resets the scale so a button hidden while enlarged reappears at normal size.
    /// </summary>
    private void OnDisable()
    {
        transform.localScale = Vector3.one;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Disabled buttons must not steal selection, otherwise hovering a locked portrait would
        // still repaint the parent.
        if(!button.interactable)
        {
            return;
        }
        EventSystem.current.SetSelectedGameObject(this.gameObject);
    }


    public void OnSelect(BaseEventData eventData)
    {
        parentUI.UpdatePaintedAdventurer(name, availableEquipmentSlots, false);
        AnimateBlowUp(true);  
    }    

    private void LateUpdate()
    {
        if(parentUI != null && parentUI.SelectedAdventurerKey != name && blownUp)
        {
            // Shrinks the button once the parent's selected key no longer matches this name.
            AnimateBlowUp(false);
        }
    }

    private void AnimateBlowUp(bool blowUp)
    {
        blownUp = blowUp; 
        // Kills any running scale tween first, so grow and shrink requests in quick succession
        // don't fight over the scale.
        blowUpSequence?.Kill();
        blowUpSequence = DOTween.Sequence();
        blowUpSequence.Append(transform.DOScale(blowUp ? 1.2f : 1f, 0.5f));                 
    }
}
