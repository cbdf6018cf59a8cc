/*
 * Makes sure the quest tracker HUD always has something to show after save data is loaded. On
 * enable it hands this object's UnityUIQuestHUD to the Quest Machine journal and subscribes to the
 * save system's data-applied event. When the event fires and no active quest is tracked, it marks
 * the first unfinished quest for tracking. Quests in the main group win over the side group, and a
 * third filtered set is the last fallback.
 */
using UnityEngine;
using UnityEngine.UI;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.UnityGUI;
using PixelCrushers.QuestMachine;
using System.Linq;

public class AssignQuestHUD : MonoBehaviour
{
    [SerializeField]
    private StringAsset mainQuestGroup;
    [SerializeField]
    private StringAsset sideQuestGroup;

    private void OnEnable()
    {
        QuestJournal qJournal = QuestMachine.GetQuestJournal();
        if (qJournal != null)
        {
            // Points the journal at this object's HUD; if it has no UnityUIQuestHUD the lookup
            // yields null.
            qJournal.questHUD = GetComponent<UnityUIQuestHUD>();
            
        }

        SaveSystem.saveDataApplied += CheckQuestAssign;

    }

    private void OnDisable()
    {
        // Unsubscribing here matches the OnEnable subscription so a disabled HUD is not called
        // after loads.
        SaveSystem.saveDataApplied -= CheckQuestAssign;
    }

    private void CheckQuestAssign()
    {
        QuestJournal qJournal = QuestMachine.GetQuestJournal();
        if (qJournal == null) return;

        // Returns early when a quest is already tracked, so it never overrides a choice already in
        // the journal.
        if (AreAnyQuestTracked(qJournal)) return;

        Quest[] mainQuests = qJournal.questList.Where(x => x.GetState() != QuestState.Successful && x.group.value == mainQuestGroup.text).ToArray();
        Quest[] sideQuests = qJournal.questList.Where(x => x.GetState() != QuestState.Successful && x.group.value == sideQuestGroup.text).ToArray();
        // Consulted only when the first two arrays are both empty.
        Quest[] otherQuests = qJournal.questList.Where(x => x.GetState() != QuestState.Successful && (x.group.value != mainQuestGroup.text || x.group.value != sideQuestGroup.text)).ToArray();

        // Only the first match in journal order is tracked; the rest keep their current flag.
        if (mainQuests.Length > 0)
        {
            mainQuests[0].showInTrackHUD = true;
        }
        else if (sideQuests.Length > 0)
        {
            sideQuests[0].showInTrackHUD = true;
        }
        else if (otherQuests.Length > 0)
        {
            otherQuests[0].showInTrackHUD = true;
        }
    }

    private bool AreAnyQuestTracked(QuestJournal journal)
    {
        foreach (Quest quest in journal.questList)
        {
            // A quest counts only if it is Active and flagged for the HUD; flagged quests in other
            // states do not stop a new assignment.
            if (quest.GetState()==QuestState.Active && quest.showInTrackHUD){
                return true;
            }
        }
        return false;
    }
}
