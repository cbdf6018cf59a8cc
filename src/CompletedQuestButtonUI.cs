/*
 * Fills a completed quest's button with its icon and title, and binds the track toggle with an
 * untoggled state plus the quest's showInTrackHUD flag.
 */
using PixelCrushers;
using PixelCrushers.QuestMachine;
using UnityEngine;

public class CompletedQuestButtonUI : QuestButtonUI
{
    public override void Assign(Quest quest, ToggleChangedDelegate trackToggleDelegate)
    {
        // A null quest leaves the button untouched.
        if (quest == null) return;
        linkedQuest = quest;
        buttonTemplate.Assign(quest.icon, 1, StringField.GetStringValue(quest.title));

        bool trackToggled = false;
        trackToggleTemplate.Assign(trackToggled, quest.showInTrackHUD, quest, trackToggleDelegate);
    }
}
