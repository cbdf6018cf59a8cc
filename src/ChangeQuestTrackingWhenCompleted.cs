/*
 * When a quest reaches Successful, this hides it from the tracking HUD and makes it untrackable.
 * It then shows one unfinished quest from the player's journal in the HUD instead, preferring
 * quests in the main group over all others. The message listener is registered only while the
 * component is enabled.
 */
using System.Linq;
using PixelCrushers;
using PixelCrushers.QuestMachine;
using UnityEngine;

public class ChangeQuestTrackingWhenCompleted : MonoBehaviour, IMessageHandler
{
    [SerializeField] 
    private StringAsset mainQuestGroup;
    
    private void OnEnable()
    {
        // An empty parameter filter lets every quest's state change through; the quest ID arrives
        // as the message parameter.
        MessageSystem.AddListener(this, "Quest State Changed", string.Empty);
    }

    private void OnDisable()
    {
        MessageSystem.RemoveListener(this);
    }

    void IMessageHandler.OnMessage(MessageArgs messageArgs)
    {
        Quest quest = QuestMachine.GetQuestInstance(messageArgs.parameter);
        if (quest != null && quest.GetState() == QuestState.Successful)
        {
            quest.showInTrackHUD = false;
            quest.isTrackable = false;
            // The journal comes from PlayerPawn while a MapManager exists and from
            // PlayerController otherwise.
            QuestJournal questJournal = MapManager.Instance != null ? PlayerPawn.Instance.GetComponent<QuestJournal>() : PlayerController.Instance.QuestJournal;
            Quest[] mainQuests = questJournal.questList.Where(x => x.GetState() != QuestState.Successful && x.group.value == mainQuestGroup.text).ToArray();
            Quest[] sideQuests = questJournal.questList.Where(x => x.GetState() != QuestState.Successful && x.group.value != mainQuestGroup.text).ToArray();
            
            // The first unfinished main quest wins, and the return keeps a side quest from also
            // being shown.
            if (mainQuests.Length > 0)
            {
                mainQuests[0].showInTrackHUD = true;
                return;
            }
            
            if (sideQuests.Length > 0)
            {
                sideQuests[0].showInTrackHUD = true;
            }
        }
    }
}
