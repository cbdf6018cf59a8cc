/*
 * Mountain door that gates use on MinersChallenge quest nodes and can leave the scene instead of
 * changing room. For the top door, or while Leave Mountain is Active, GoThroughDoorCoroutine hands
 * off to LeavingSceneCoroutine. That coroutine plays the walk-in step, fades the player out and
 * loads the dungeon scene for an entrance or the village scene for an exit. Otherwise the
 * inherited room change runs. Entering a room named ENTRANCE also switches the event music to
 * NoEvent first.
 */
using System.Collections;
using DG.Tweening;
using PixelCrushers.DialogueSystem.Wrappers;
using PixelCrushers.QuestMachine;
using UnityEngine;

public class MalimaMountainDoor : Door
{
    [Space]
    [SerializeField] private bool topDoor;
    /// <summary>
    /// Captured when a passage starts and read at the end of LeavingSceneCoroutine to choose
    /// SceneHandler.loadingFrom.
    /// </summary>
    private bool leavingMountain;

    public override bool IsInteractable()
    {
        // The Stay Hidden node of `MinersChallenge` quest relates to the Rusted Miner's interactions with entering their lair and using the door here.
        // If the NodeState is True (2), then it means they are hiding, and interactions should be disabled.
        QuestNodeState hidingNode = QuestMachine.GetQuestNodeState("MinersChallenge", "Stay Hidden");
        // Disable the door when the lair is off-limits (itself a sign of the player having chosen to leave the mountain).
        QuestNodeState leaveNode = QuestMachine.GetQuestNodeState("MinersChallenge", "Leave Mountain");
        string currentSceneName = SceneHandler.GetCurrentScene().name;
        // For example, with Stay Hidden not True and Leave Mountain Active, the door works only in
        // a scene whose name contains Dungeon. When Leave Mountain is in any other state, the
        // scene name does not matter.
        return hidingNode != QuestNodeState.True && (currentSceneName.Contains("Dungeon") || leaveNode != QuestNodeState.Active);
    }

    protected override IEnumerator GoThroughDoorCoroutine()
    {
        leavingMountain = QuestMachine.GetQuestNodeState("MinersChallenge", "Leave Mountain") == QuestNodeState.Active;
        if (topDoor || leavingMountain)
        {
            // Started on this door, not on the player. The inherited coroutine is skipped by the
            // yield break.
            StartCoroutine(LeavingSceneCoroutine());
            yield break;
        }

        yield return base.GoThroughDoorCoroutine();
    }
    
    public override void ChangeRoom(SpriteRenderer character, int targetSortingOrder, bool teleport = false)
    {
        if (this.targetRoom != null && this.targetRoom.name == "ENTRANCE")
        {
            MusicAndAmbiancePlayer.Instance.SwitchEventMusic("NoEvent");
        }
        base.ChangeRoom(character, targetSortingOrder, teleport);
    }

    private IEnumerator LeavingSceneCoroutine()
    {
        if (LinkedLock != null)
        {
            LinkedLock.LockType = LockType.NONE;
        }

        PlayerController player = PlayerController.Instance;
        player.DisableVerticalGravity();
        Animator anim = this.GetComponent<Animator>();
        player.SwitchCharacterControllerState( CharacterController2D.State.BLOCKED);

        player.transform.position = new Vector3(this.Position.transform.position.x, player.transform.position.y, player.transform.position.z);
        int prevOrder = player.ObjectSprite.sortingOrder;

        if (this.doorAnimator != null)
        {
            this.PlayOpenCloseSFX();
            this.doorAnimator.SetTrigger("Open");
            this.doorAnimator.SetBool("playerInRange", false);
        }

        AnimatorOverrideController overrideAnimator = player.Animator.runtimeAnimatorController as AnimatorOverrideController;

        if (this.reverseFirstAnimation)
        {
            overrideAnimator[this.entryType == EntryType.Entrance ? "Walk_Back_In" : "Walk_Front_In"] = overrideAnimator[this.entryType == EntryType.Entrance ? "Walk_Front_In" : "Walk_Back_In"];
        }
        else if (this.reverseSecondAnimation)
        {
            overrideAnimator[this.entryType == EntryType.Entrance ? "Walk_Back_Out" : "Walk_Front_Out"] = overrideAnimator[this.entryType == EntryType.Entrance ? "Walk_Front_Out" : "Walk_Back_Out"];
        }

        player.Animator.SetInteger(this.entryType.ToString(), 1);
        yield return null;

        float animationTime = player.Animator.GetCurrentAnimatorStateInfo(0).length;
        yield return new WaitForSeconds(animationTime / 2 - 0.05f);

        // Unlike the inherited passage, the player is drawn one order above the door and always
        // fades out, which needs SpriteRenderer to be set.
        player.ObjectSprite.sortingOrder = this.SpriteRenderer.sortingOrder + 1;

        player.ObjectSprite.DOFade(0f, animationTime / 2);
        yield return new WaitForSeconds(animationTime / 2);

        // Only exits set loadingFrom; an entrance leaves the previous value in place.
        if (entryType == EntryType.Exit)
        {
            //Scene transition to Malima Village
            SceneHandler.loadingFrom = leavingMountain ? SceneHandler.LoadingFrom.RustedMinerLair : SceneHandler.LoadingFrom.DragonLair;
        }
        SceneHandler.Load(this.entryType == EntryType.Entrance ? SceneHandler.Scene.Zone9_DragonMountain_Dungeon.ToString() : SceneHandler.Scene.MinersVillage.ToString());
    }
}
