using PixelCrushers;
using PixelCrushers.QuestMachine;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;

public class MinerBaseCampSceneManager : WTIHSceneManager
{
    [SerializeField] GameObject jade;
    [SerializeField] GameObject liftPlatform;
    [SerializeField] PlayableDirector normalEntrance;
    [SerializeField] PlayableDirector drystanEntrance;

    public void UnlockPathToVox()
    {
        // Move pawn that blocked off the next level 
        MapCacheManipulation.SlidePawnToPos("Bowie_Pawn_Z2", new Vector3Int(16, 23, 0));
    }

    protected override void LoadSceneState()
    {
        base.LoadSceneState();
        
        // Check relevant quest nodes to enable/disable Drystan-related cutscenes/objects
        var FindingDrystanStatus = QuestMachine.GetQuestState("FindingDrystan");
        var FindDrystanStatus = QuestMachine.GetQuestNodeState("FindingDrystan", "Find Drystan");
        var TalkToJadeStatus = QuestMachine.GetQuestNodeState("FindingDrystan", "Talk to Jade");
        var ReturnToJadeStatus = QuestMachine.GetQuestNodeState("FindingDrystan", "Return to Jade");

        if (jade != null)
        {
            // Jade shows only while the quest is active and "Find Drystan" is True.
            jade.SetActive((FindingDrystanStatus == QuestState.Active && FindDrystanStatus == QuestNodeState.True));
        }

        // Keep lift up until the return to Jade step has started, lower it otherwise
        liftPlatform.transform.position = new Vector3(liftPlatform.transform.position.x, ReturnToJadeStatus == QuestNodeState.Inactive ? 3.25f : 0f, liftPlatform.transform.position.z);

        // If player has been to Drystan quest phase 2 & hasn't seen him take the lift yet, play cutscene
        if (TalkToJadeStatus == QuestNodeState.Active)
        {
            if (!DialogueLua.GetVariable("SawDrystanTakingElevator").asBool)
            {
                // The flag is set before playing so the Drystan cutscene plays once; the early
                // return skips the normal entrance.
                DialogueLua.SetVariable("SawDrystanTakingElevator", true);
                drystanEntrance.Play();
                return;
            }
        }

        // By default, play normal entrance cutscene
        normalEntrance.Play();
    }
}
