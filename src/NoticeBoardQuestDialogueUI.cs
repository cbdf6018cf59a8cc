/*
 * A notice-board quest UI that spreads offerable quests over a fixed set of job cards at random
 * positions. ShowJobs opens the panel and hides every card. It then puts each quest on a random
 * free card until cards run out, and shows the filled cards and selects the first. Clicking a card
 * accepts its quest through the base AcceptQuest flow, hides the card and returns it to the free
 * list.
 */
using System.Collections.Generic;
using FMODUnity;
using PixelCrushers;
using PixelCrushers.QuestMachine;
using UnityEngine;
using UnityEngine.EventSystems;

public class NoticeBoardQuestDialogueUI : WTIHQuestDialogueUI
{
    [SerializeField] private EventReference OnSelectSFX;
    [SerializeField] private List<NoticeBoardButton> noticeBoardButtons;
    /// <summary>
    /// Both lists are rebuilt on each ShowJobs call; a card moves to buttonsWithQuests when it gets
    /// a quest and back to buttonsWithoutQuests when clicked.
    /// </summary>
    [SerializeField] private List<NoticeBoardButton> buttonsWithoutQuests;
    [SerializeField] private List<NoticeBoardButton> buttonsWithQuests;

    public void ShowJobs(List<Quest> offerableQuests, QuestParameterDelegate acceptHandler)
    {
        OpenUI();
        
        if (uiPanel == null) uiPanel = GetComponent<UIPanel>();
        uiPanel.Open();
        this.acceptHandler = acceptHandler;
        SetControlButtons(false, false, false);

        buttonsWithoutQuests = new List<NoticeBoardButton>(noticeBoardButtons);
        buttonsWithQuests = new List<NoticeBoardButton>();
        
        noticeBoardButtons.ForEach(button => button.gameObject.SetActive(false));
        
        foreach (var quest in offerableQuests)
        {
            // With more quests than cards, the surplus quests are not placed.
            if (buttonsWithoutQuests.Count <= 0) break;
            bool buttonIsUsed = false;
            
            // A quest already on a card is skipped, so a duplicate entry in offerableQuests does
            // not take a second card.
            foreach (var questButton in buttonsWithQuests)
            {
                if (questButton.LinkedQuest == quest)
                {
                    buttonIsUsed = true;
                }
            }

            if (buttonIsUsed) continue;
            
            var randomButton = buttonsWithoutQuests[Random.Range(0, buttonsWithoutQuests.Count)];
            var uiButton = randomButton.GetComponent<UnityEngine.UI.Button>();
            
            // Clearing listeners first keeps a reused card from also accepting the quest it held
            // in an earlier ShowJobs call.
            uiButton.onClick.RemoveAllListeners();
            uiButton.onClick.AddListener(() =>
            {
                // The lambda captures this iteration's quest and button, so each card accepts only
                // its own quest.
                selectedQuest = quest; 
                AcceptQuest();
                uiButton.gameObject.SetActive(false);
                NoticeBoardButton noticeBoardButton = uiButton.GetComponent<NoticeBoardButton>();
                if (buttonsWithQuests.Contains(noticeBoardButton))
                {
                    buttonsWithQuests.Remove(noticeBoardButton);
                }
                buttonsWithoutQuests.Add(noticeBoardButton);
                if (!OnSelectSFX.IsNull)
                {
                    RuntimeManager.PlayOneShot(OnSelectSFX);
                }
            });
                
            randomButton.SetOfferContent(quest);
            buttonsWithoutQuests.Remove(randomButton);
            buttonsWithQuests.Add(randomButton);
        }

        foreach (var button in buttonsWithQuests)
        {
            button.gameObject.SetActive(true);
        }
        
        // With no quests placed, nothing is selected.
        if (buttonsWithQuests.Count > 0)
            EventSystem.current.SetSelectedGameObject(buttonsWithQuests[0].gameObject);
    }
}
