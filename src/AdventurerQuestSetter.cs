/*
 * A type or rank page button for the adventurer guild window. On enable, a rank button locks
 * itself if its index reaches the parent window's MaxRankUnlocked, and a type button takes its
 * localized name. Selecting it tells the window to switch page and rewires navigation between the
 * two rows. Each frame it shades its selection image to show focus or the active page.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PixelCrushers.DialogueSystem;
using TMPro;

public class AdventurerQuestSetter : MonoBehaviour, ISelectHandler
{
    [SerializeField] private int index;
    [SerializeField] private bool isRank;
    [SerializeField] private string localizedFieldName;

    private CanvasGroup canvasGroup;
    private Image selectionImage;
    private Button button;
    private AdventurerGuildUI adventurerUI;

    private bool canAccessRank;

    private void OnEnable()
    {
        adventurerUI = GetComponentInParent<AdventurerGuildUI>();
        canvasGroup = GetComponent<CanvasGroup>();
        selectionImage = GetComponentInChildren<Image>(true);
        button = GetComponent<Button>();

        if (isRank)
        {
            // Computed once per enable. With MaxRankUnlocked 2, only indices 0 and 1 are open; the
            // rest are dimmed to a third and made non-interactable.
            canAccessRank = index < adventurerUI.MaxRankUnlocked;
            canvasGroup.interactable = canAccessRank;
            canvasGroup.alpha = canAccessRank ? 1 : 0.33f;
        }
        else
        {
            TextMeshProUGUI text = GetComponentInChildren<TextMeshProUGUI>(true);
            text.text = DialogueManager.GetLocalizedText("Adventurer_Quest_Type_" + index + "_Name");
        }
    }

    private void LateUpdate()
    {
        if (isRank)
        {
            // Focus that lands on a locked rank is pushed back to the current rank button.
            if (!canAccessRank && EventSystem.current.currentSelectedGameObject == gameObject)
            {
                EventSystem.current.SetSelectedGameObject(adventurerUI.CurrentRankButton.gameObject);
            }
        }

        bool selected = isRank ? adventurerUI.RankIndex == index : adventurerUI.TypeIndex == index;

        // Alpha is 1 when focused and 0.5 when this is the active page but not focused; otherwise
        // the image is hidden.
        float imageAlpha = 0;
        if (EventSystem.current.currentSelectedGameObject == gameObject) imageAlpha = 1;
        else if (selected) imageAlpha = 0.5f;
        selectionImage.color = new Color(1, 1, 1, imageAlpha);
    }

    public void OnSelect(BaseEventData eventData)
    {
        if (isRank && !canAccessRank)
            return;

        adventurerUI.ChangePage(index, isRank);

        Navigation nav = button.navigation;
        // Type buttons point Down at the current rank and rank buttons point Up at the current
        // type, so vertical moves land on the active page.
        nav.selectOnDown = isRank ? button.navigation.selectOnDown : adventurerUI.CurrentRankButton;
        nav.selectOnUp = isRank ? adventurerUI.CurrentTypeButton : button.navigation.selectOnUp;
        nav.selectOnLeft = button.navigation.selectOnLeft;
        nav.selectOnRight = button.navigation.selectOnRight;

        button.navigation = nav;
    }
}
