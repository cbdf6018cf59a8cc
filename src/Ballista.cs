/*
 * Repairable ballista used in two stages. The first interaction prepares the wind-up minigame and
 * marks the windup done. The next interaction fires, disables the interactable, moves the object
 * to the Ground layer and enables the balancing minigame. Once repaired to working it plays the
 * load animation. After save data is applied, it hides itself unless the Build Ballista quest node
 * is true. EndStrengthMinigame finishes the wind-up minigame from outside with a result of 1.
 */
using FMODUnity;
using PixelCrushers.QuestMachine;
using UnityEngine;
using RepairStatus = IRepairable.RepairStatus;

public class Ballista : RepairableObject, IUsable
{
    [SerializeField] private Minigame windUpMinigame;
    [SerializeField] private Minigame balancingMinigame;

    private bool completedWindup;
    private bool shotSpear;

    public override void Awake()
    {
        base.Awake();
        animator = GetComponent<Animator>();
    }

    public override void Start()
    {
        base.Start();
        PixelCrushers.SaveSystem.saveDataApplied += OnSaveDataApplied;
    }

    public override void OnDisable()
    {
        base.OnDisable();
        PixelCrushers.SaveSystem.saveDataApplied -= OnSaveDataApplied;
    }

    private void OnSaveDataApplied()
    {
        if(QuestMachine.GetQuestNodeState("SnowyFields", "Build Ballista") != QuestNodeState.True)
        {
            gameObject.SetActive(false);
            return;
        }
        if (QuestMachine.GetQuestNodeState("SnowyFields", "Load Ballista") == QuestNodeState.True)
            animator.Play("Ballista_Idle_Loaded");
    }

    public void OnInteract()
    {
        // Once the spear has been shot and the ballista is broken, interaction does nothing.
        if (status == RepairStatus.BROKEN && shotSpear)
            return;
        if (completedWindup)
        {
            if (animator != null)
                animator.SetTrigger("Fire");
            RuntimeManager.PlayOneShotAttached("event:/Actions/Bow and Rope Minigame/Bow Firing", gameObject);
            interactable.gameObject.SetActive(false);
            shotSpear = true;
            gameObject.layer = LayerMask.NameToLayer("Ground");
            balancingMinigame.gameObject.SetActive(true);
        }
        else
        {
            windUpMinigame.PrepareForStart();
            // This is set as soon as the minigame is prepared, not when it is won, so the next
            // interaction fires.
            completedWindup = true;
        }
    }

    public void ReactivateInteractable()
    {
        interactable.gameObject.SetActive(true);
    }

    public override void OnRepair()
    {
        base.OnRepair();
        if (status == RepairStatus.WORKING)
            animator.SetTrigger("Load");
    }

    public void OnConfirm(ItemObject withItem = null)
    {
    }

    public void OnCancel()
    {
    }

    public bool IsInteractable()
    {
        return !shotSpear;
    }

    public void EndStrengthMinigame()
    {
        windUpMinigame.SetResult(1);
        windUpMinigame.EndMinigame();
    }
}
