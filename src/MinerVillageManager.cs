/*
 * Prepares the miners' village each time the scene loads. It first rewrites MinersChallenge quest
 * nodes, so that a save made partway through the mountain sequence resumes from the point after
 * Opal's talk. It then calls the base loader and hides every optional object: notice board, the
 * three character groups and Feldspar's agent. Finally it switches on how the scene was entered. A
 * new game places the player and platforms and plays the good ending. A loaded game or a normal
 * arrival re-enables objects from two flags: whether the quest succeeded, and whether Stay Hidden
 * is True.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;
using UnityEngine.Playables;
using Cinemachine;
using PixelCrushers;

public class MinerVillageManager : WTIHSceneManager
    {
        [Header("Miners Village Entrance")]
        [SerializeField] private PlayableDirector normalEntrance;
        [Space]
        [SerializeField] private DoorwayPoint door;

        [SerializeField] private PlayableDirector mountainEntrance;
        [SerializeField] private PlayableDirector goodEnding;

        [Space]
        [SerializeField] private GameObject disputeCharacters;
        [SerializeField] private GameObject goodEndingCharacters;
        [SerializeField] private GameObject badEndingCharacters;
        [SerializeField] private NPCAgent feldsparAgent;
        
        [Space]
        [SerializeField] private MovingPlatform[] platforms; // Opal's fall triggers the location of the platforms
        
        [Space]
        [SerializeField] private SpriteRenderer noticeBoardSprite;
        [SerializeField] private Sprite noticeBoardActive;
        [SerializeField] private Sprite noticeBoardInactive;
        [SerializeField] private Interactable noticeBoardInteractable;
        
        /// <summary>
        /// Turns off every later step of the final quest, then reactivates only Solve the
        /// Mountain's Secret, leaving the quest as it stood right after Opal's talk.
        /// </summary>
        private void ResetFinalQuestToAfterOpalTalk()
        {
            QuestMachine.SetQuestNodeState("MinersChallenge", "Solve the Mountain's Secret", QuestNodeState.Inactive);
            QuestMachine.SetQuestNodeState("MinersChallenge", "Explore Lair", QuestNodeState.Inactive);
            QuestMachine.SetQuestNodeState("MinersChallenge", "Confront Dragon", QuestNodeState.Inactive);
            QuestMachine.SetQuestNodeState("MinersChallenge", "Stay Hidden", QuestNodeState.Inactive);
            QuestMachine.SetQuestNodeState("MinersChallenge", "Leave Mountain", QuestNodeState.Inactive);
            // Solve the Mountain's Secret is set Inactive first and Active last, so the method
            // ends with it freshly activated.
            QuestMachine.SetQuestNodeState("MinersChallenge", "Solve the Mountain's Secret", QuestNodeState.Active);
        }
        
        protected override void LoadSceneState()
        {
            // These node states are captured before any of the changes below, so the later checks
            // test the states as saved.
            var minersChallenge = QuestMachine.GetQuestState("MinersChallenge");
            var solveMountainSecret = QuestMachine.GetQuestNodeState("MinersChallenge", "Solve the Mountain's Secret");
            var exploreLair = QuestMachine.GetQuestNodeState("MinersChallenge", "Explore Lair");
            var confrontDragon = QuestMachine.GetQuestNodeState("MinersChallenge", "Confront Dragon");
            // If they entered their quest, assume they failed if they still don't have confrontDragon
            if (confrontDragon == QuestNodeState.True)
                QuestMachine.SetQuestNodeState("MinersChallenge", "Stay Hidden", QuestNodeState.Inactive);
            
            // If they finished the entire quest but solveMountain is still entered, reset to Opal's talk
            if (solveMountainSecret == QuestNodeState.Active)
            {
                // Cycling the node through Inactive before Active makes the second call a real
                // change of state rather than a repeat of the current one.
                QuestMachine.SetQuestNodeState("MinersChallenge", "Solve the Mountain's Secret", QuestNodeState.Inactive);
                QuestMachine.SetQuestNodeState("MinersChallenge", "Solve the Mountain's Secret", QuestNodeState.Active);
            }
            
            // Read only after the Stay Hidden reset above, so a save where Confront Dragon is True
            // sees Stay Hidden as Inactive.
            var stayHidden = QuestMachine.GetQuestNodeState("MinersChallenge", "Stay Hidden");
            var leaveMountain = QuestMachine.GetQuestNodeState("MinersChallenge", "Leave Mountain");

            // True only when the whole MinersChallenge quest is Successful, not merely one node.
            bool isOpalTalkCompleted = minersChallenge == QuestState.Successful;
            
            // If they have gone to lair and then save again before dragon encounter, reset to post opal talk
            if (!isOpalTalkCompleted && SceneHandler.loadingFrom == SceneHandler.LoadingFrom.LOADGAME)
            {
                // The loadingFrom check in the third clause always holds here, because the outer
                // condition already requires loadingFrom to be LOADGAME.
                if (exploreLair == QuestNodeState.Active || 
                    (confrontDragon == QuestNodeState.Active) && stayHidden == QuestNodeState.Active ||
                    (confrontDragon == QuestNodeState.True) && SceneHandler.loadingFrom != SceneHandler.LoadingFrom.NEWGAME)
                {
                    // Because && binds tighter than ||, this branch runs when Explore Lair is
                    // Active, when Confront Dragon and Stay Hidden are both Active, or when
                    // Confront Dragon is True.
                    ResetFinalQuestToAfterOpalTalk();
                }
                else if (leaveMountain == QuestNodeState.Active)
                {
                    ResetFinalQuestToAfterOpalTalk();
                }
            }
            
            base.LoadSceneState();

            // Everything optional starts off so that each case below only has to switch on what it
            // needs.
            noticeBoardInteractable.gameObject.SetActive(false);
            noticeBoardSprite.sprite = noticeBoardInactive;
            disputeCharacters.SetActive(false);
            goodEndingCharacters.SetActive(false);
            badEndingCharacters.SetActive(false);
            feldsparAgent.enabled = false;

            // Derived from Stay Hidden being True, not from the Confront Dragon node itself.
            bool confrontDragonCompleted = stayHidden == QuestNodeState.True;
            
            switch (SceneHandler.loadingFrom)
            {
                case SceneHandler.LoadingFrom.NEWGAME:
                    PlayerController.Instance.transform.position = door.Position.transform.position;
                    foreach(MovingPlatform platform in platforms)
                        platform.Rigidbody2D.transform.localPosition = platform.Positions[platform.Positions.Length -1];
                    goodEndingCharacters.SetActive(true);
                    goodEnding.Play();
                    CreditsManager.StartEndingMusic(true);
                    break;
                case SceneHandler.LoadingFrom.LOADGAME:
                    PlayerController.Instance.transform.position = door.Position.transform.position;
                    foreach(MovingPlatform platform in platforms)
                        platform.Rigidbody2D.transform.localPosition = platform.Positions[platform.Positions.Length -1];
                    noticeBoardInteractable.gameObject.SetActive(isOpalTalkCompleted);
                    noticeBoardSprite.sprite = isOpalTalkCompleted ? noticeBoardActive : noticeBoardInactive;
                    disputeCharacters.SetActive(!isOpalTalkCompleted);
                    // With the quest Successful and Stay Hidden True, the bad-ending group shows
                    // and Feldspar stays off. With the quest Successful and Stay Hidden not True,
                    // Feldspar is enabled instead.
                    badEndingCharacters.SetActive(isOpalTalkCompleted && confrontDragonCompleted);
                    feldsparAgent.enabled = isOpalTalkCompleted && !confrontDragonCompleted;
                    mountainEntrance.Play();
                    break;
                // Same object rules as a loaded game, but the player and platforms keep their
                // positions and the normal entrance plays.
                default:
                    noticeBoardInteractable.gameObject.SetActive(isOpalTalkCompleted);
                    noticeBoardSprite.sprite = isOpalTalkCompleted ? noticeBoardActive : noticeBoardInactive;
                    disputeCharacters.SetActive(!isOpalTalkCompleted);
                    badEndingCharacters.SetActive(isOpalTalkCompleted && confrontDragonCompleted);
                    feldsparAgent.enabled = isOpalTalkCompleted && !confrontDragonCompleted;
                    normalEntrance.Play();
                    break;
            }
        }
    }
