/*
 * An item recipient for the ox, which changes its animator controller and dialogue portrait to
 * match the held item. OnEnable caches the actor and its default portrait. Then, unless testing in
 * the editor, it destroys the object outside "Player" scenes when the ox step is below 3 or there
 * are no cart upgrades, and the camp tile or biome is unknown. In that case BlockRecordData makes
 * saving keep the stored data.
 */
using PixelCrushers.DialogueSystem;
using PixelCrushers;
using UnityEngine;

public class OxCustomization : NPCItemRecipient
{
    DialogueActor actor;
    Sprite defaultPortrait;

    public bool BlockRecordData { get; set; }

    [SerializeField]
    private bool testing;

    public override void OnEnable()
    {
        // Reset on each enable; only the destroy branch below sets it.
        BlockRecordData = false;
        base.OnEnable();
        actor = GetComponent<DialogueActor>();
        defaultPortrait = actor.spritePortrait;
        if (Application.isEditor && testing)
        {
            return;
        }
        if (DialogueLua.GetVariable("OxStep").asInt < 3 || PlayerPawn.CartUpgrades == "")
        { 
            if (!SceneHandler.GetCurrentScene().name.Contains("Player"))
            {
                if (MapManager.TileBeforeCamp == null || string.IsNullOrEmpty(GameManager.Instance.LastCampBiome))
                {
                    BlockRecordData = true;
                    Destroy(gameObject);
                }
            }
        }
    }

    public override string RecordData()
    {
        //incase the first dialogue already changed the portait, we need to make sure it doesn't save
        if (BlockRecordData) 
        {
            // Serializes the stored data, not the current held item.
            return SaveSystem.Serialize(o_data);
        }
        return base.RecordData();
    }

    public override bool ButtonInteractability(ItemButton itemButton)
    {
        // Only items that carry an ox animator can be chosen.
        return itemButton.LinkedItem.itemSO.newOxAnimator != null;
    }

    protected override void SetNewHolding(Item itemSO)
    {
        base.SetNewHolding(itemSO);

        // With no held item, or one without an ox animator, both the controller and the portrait
        // fall back to their defaults.
        npc.Animator.runtimeAnimatorController = holdingItem == null || holdingItem.newOxAnimator == null ? defaultAnimator : holdingItem.newOxAnimator;
        actor.spritePortrait = holdingItem == null || holdingItem.newOxAnimator == null ? defaultPortrait : holdingItem.newOxPortrait;
        if (DialogueManager.Instance != null && DialogueManager.Instance.activeConversation != null)
        {
            // Also updates the running conversation, so the new portrait shows at once.
            DialogueManager.Instance.activeConversation.conversationController.conversantInfo.portrait = actor.spritePortrait;
        }
    }
}
