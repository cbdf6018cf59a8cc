/*
 * State that walks an NPC to a door and through it. OnEnter picks the entrance of the target's
 * building when the NPC is outside, or the exit of its current building when inside. Tick waits
 * until the door's interactable is active, moves the NPC there and starts a coroutine once it
 * arrives. The coroutine steps into the doorway, opens the door, fades the NPC out, moves it to
 * the linked doorway, updates building membership and then sets FinishedUsingDoor. OnExit frees
 * the door, shows the NPC's interactable again and clears that flag.
 */
using System.Collections;
using UnityEngine;
using PixelCrushers;
using DG.Tweening;

public class UseDoor : IState
{
    NPCAgent _agent;
    Interactable _interactable;
    bool coroutineStarted;
    DoorwayPoint door;
    BuildingLocation building;

    public UseDoor(NPCAgent agent)
    {
        _agent = agent;
        _interactable = _agent.GetComponentInChildren<Interactable>();
    }

    public void OnEnter()
    {
        if (_agent.NPCController.LocatedIn == null)
        {
            AIUsable usable = _agent.Target.GetComponent<AIUsable>();
            // A target without an AIUsable must carry a CharacterController2D, whose building is
            // used instead.
            building = usable == null ? _agent.Target.GetComponent<CharacterController2D>().LocatedIn : usable.LocatedIn;
            door = building.entrance;
        }
        else
        {
            building = _agent.NPCController.LocatedIn;
            door = building.exit;
        }

        coroutineStarted = false;
    }

    public void Tick()
    {
        // Nothing happens while the door's interactable is inactive.
        if (!door.interactable.gameObject.activeInHierarchy) return;

        // coroutineStarted keeps the coroutine from starting twice while MoveTowards keeps
        // reporting true on later ticks.
        if (!coroutineStarted && _agent.NPCController.MoveTowards(door.Position, 1))
        {
            _agent.NPCController.StopMovement();
            _agent.StartCoroutine(UseDoorCoroutine());
        }
    }

    private IEnumerator UseDoorCoroutine()
    {
        coroutineStarted = true;
        door.UsedBy = _agent.NPCController;
        // Hides the NPC's own interactable while it passes through; OnExit turns it back on.
        _interactable.gameObject.SetActive(false);

        _agent.NPCController.DisableVerticalGravity();
        _agent.NPCController.Animator.SetBool("IsMoving", true);

        // Exits without ReverseFirstAnimation step 0.15 below the door point and every other case
        // steps 0.15 above it. A door at y = 2 gives 1.85 or 2.15.
        var yOffset = door.entryType == EntryType.Exit && !door.ReverseFirstAnimation ? door.Position.transform.position.y - 0.15f : door.Position.transform.position.y + 0.15f;
        var target = new Vector3(door.Position.transform.position.x, yOffset, _agent.transform.position.z);

        _agent.transform.DOMove(target, 0.65f).OnComplete(() => _agent.NPCController.Animator.SetBool("IsMoving", false));
        // The wait matches the 0.65 s tween, so the door opens only after the step is done.
        yield return new WaitForSeconds(0.65f);

        if (door.doorAnimator != null)
        {
            // play sfx...
            door.PlayOpenCloseSFX();
            door.doorAnimator.SetTrigger("Open");

            // Waiting one frame lets the animator enter the opening state before its clip length
            // is read. The NPC then waits two thirds of that clip.
            yield return null;
            yield return new WaitForSeconds(door.doorAnimator.GetCurrentAnimatorStateInfo(0).length * 2f / 3f);
        }

        _agent.NPCController.ObjectSprite.DOFade(0f, 0.4f);
        // Proceeds only once the fade has brought alpha exactly to 0.
        yield return new WaitUntil(() => _agent.NPCController.ObjectSprite.color.a == 0f);

        PassThroughDoorway(_agent.NPCController.ObjectSprite);
        _agent.NPCController.ReactivateVerticalGravity(0);
        _agent.FinishedUsingDoor = true;
    }

    void PassThroughDoorway(SpriteRenderer character)
    {
        // The sorting layer name is taken from the target layer enum's name.
        character.sortingLayerName = door.targetLayer.ToString();
        character.sortingOrder = _agent.NPCController.DefaultSortingOrder;
        character.transform.position = new Vector3(door.LinkedDoorway.Position.transform.position.x, door.LinkedDoorway.Position.transform.position.y, character.transform.position.z);
        // The NPC stays visible only if the building's interior is active or it is heading
        // outside. A hidden NPC is set straight to opaque white so it shows fully when it is
        // enabled again.
        character.enabled = building.insideEnvironment.activeInHierarchy || door.targetLayer == DoorwayPoint.TargetLayer.Outside;

        // LocatedIn is null whenever the NPC ends up outside.
        _agent.NPCController.LocatedIn = door.targetLayer != DoorwayPoint.TargetLayer.Outside ? building : null;

        if (door.entryType == EntryType.Exit) building.RemoveCharacter(_agent.NPCController);
        else building.AddCharacter(_agent.NPCController);

        if (character.enabled) character.DOFade(1f, 0.5f);
        else character.color = Color.white;

        if (door.entryType == EntryType.Exit && door.DoorAnimator != null) door.DoorAnimator.SetBool("Open", false);
    }

    /// <summary>
    /// Runs the same cleanup whether or not the coroutine finished.
    /// </summary>
    public void OnExit()
    {
        door.UsedBy = null;
        _interactable.gameObject.SetActive(true);
        _agent.FinishedUsingDoor = false;
    }
}
