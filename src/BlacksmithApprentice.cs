/*
 * Runs a static forging queue. AddItemToQueue enqueues copies of an item and starts a DOTween
 * sequence if none is playing; each finished sequence mails one item and starts the next while
 * items remain. The queue, progress and sequence are static, so forging continues across
 * apprentice instances. An instance only drives the progress bar and registers the Lua functions
 * used by dialogue.
 */
using UnityEngine;
using UnityEngine.UI;
using PixelCrushers.QuestMachine;
using PixelCrushers.DialogueSystem;
using System.Collections.Generic;
using DG.Tweening;

public class BlacksmithApprentice : RecruitableVillager
{
    public static Queue<Item> ItemsQueued;

    /// <summary>
    /// Tweens from 0 to 1 over timeToCompleteItem seconds for each item and is reset to 0 on
    /// completion.
    /// </summary>
    private static float percentageComplete = 0;
    private static float timeToCompleteItem = 5f;

    [SerializeField] private GameObject progressBarUI;
    [SerializeField] private Image progressBarFill;

    public static Sequence ApprenticeForgingSequence;

    protected override void OnEnable()
    {
        base.OnEnable();

        Lua.RegisterFunction("OpenBlacksmithApprenticeUI", this, SymbolExtensions.GetMethodInfo(() => OpenApprenticeUI()));
        Lua.RegisterFunction("HasOrders", this, SymbolExtensions.GetMethodInfo(() => HasOrders()));
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        Lua.UnregisterFunction("OpenBlacksmithApprenticeUI");
        Lua.UnregisterFunction("HasOrders");
    }

    private void OpenApprenticeUI()
    {
        UIManager.Instance.BlacksmithApprenticeUI.OpenUI();
    }

    public static void AddItemToQueue(Item item, int quantity)
    {
        if (ItemsQueued == null)
        {
            ItemsQueued = new Queue<Item>();
        }

        for (int i = 0; i < quantity; i++)
        {
            ItemsQueued.Enqueue(item);
        }

        // Starts only when idle; a running chain picks up the new items itself because OnComplete
        // checks the count.
        if (ApprenticeForgingSequence == null || !ApprenticeForgingSequence.IsPlaying())
        {
            StartForgingNextItem();
        }
    }

    private void LateUpdate()
    {
        progressBarUI.SetActive(ApprenticeForgingSequence != null && ApprenticeForgingSequence.IsPlaying());
        progressBarFill.fillAmount = progressBarUI.activeInHierarchy ? percentageComplete : 0f;
    }

    private static void StartForgingNextItem()
    {
        // Killing the old sequence keeps two tweens from writing percentageComplete at once.
        ApprenticeForgingSequence?.Kill();
        ApprenticeForgingSequence = DOTween.Sequence();

        ApprenticeForgingSequence.Append(DOTween.To(() => percentageComplete, x => percentageComplete = x, 1, timeToCompleteItem));
        ApprenticeForgingSequence.OnComplete(() =>
        {
            percentageComplete = 0f;

            Mailbox.EnqueueMail(ItemsQueued.Dequeue());

            if (ItemsQueued.Count > 0)
            {
                StartForgingNextItem();
            }
        });
    }

    public bool HasOrders()
    {
        foreach (Quest quest in PlayerController.Instance.QuestJournal.questList)
        {
            // Any active quest with at least three labels and a non-null first label counts as an
            // order; the first match returns.
            if (quest.GetState() != QuestState.Active || quest.labels.Count < 3 || quest.labels[0] == null) { continue; }
            
            return true;
        }

        return false;
    }
}
