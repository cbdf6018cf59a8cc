/*
 * Lets the player harvest a world object with a tool of a required type and level, or with no
 * item, and saves how much of it is left. OnInteract checks that harvesting is possible, then
 * either confirms at once with the only matching item or opens the item selector. The selector's
 * choice comes back through OnConfirm. OnConfirm swaps the player's use animations and starts
 * GatherCoroutine, which removes one health point per pass and adds a random item stack each time.
 * The coroutine stops when health runs out or the inventory has no room. OnCancel interrupts it.
 * healthPoint is the state shared by the save methods, the hit feedback and the visibility of the
 * interaction prompts.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using FMODUnity;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;

[RequireComponent(typeof(CallSaveMethodsOnEvent))]
public class Harvestable : Saver, IUsable, IHittable
{
    [Header("Gathering Information")]
    [SerializeField] private Item.ItemType requiredItem;
    [SerializeField] private int itemLevelRequired;
    /// <summary>
    /// Indices 0, 1 and 2 hold the build-up, loop and wind-down clips that OnConfirm installs, so
    /// at least three entries are needed whenever an item is used.
    /// </summary>
    [SerializeField] protected AnimationClip[] animations;
    [Space, SerializeField] private int maxHealth;
    /// <summary>
    /// Each entry's quantity is the centre of the random stack size rolled by GetItemToGather.
    /// </summary>
    [SerializeField] private List<ItemQuantityCombo> gatherableItems;

    [Header("Positions Information")]
    [SerializeField] private bool changePlayerPosition, changePlayerRotation;
    [SerializeField] private Transform midPoint;
    /// <summary>
    /// Only the first and last entries are read.
    /// </summary>
    [Tooltip("Index 0 is the left position, Index 1 is the right"),SerializeField] private Transform[] playerPositions;

    [Header("Animation")]
    [SerializeField] private bool fallAnimationOnLastHit;
    [SerializeField] private bool playDestroyAndHitConcurrently;

    [Tooltip("How much points of durability this gatherable object takes away from the item used."), SerializeField] private int toolDamage = 1;
    [SerializeField] private int amountOfHitsForSameLevelItem = 3;
    /// <summary>
    /// Extra horizontal distance that pushes the stand points outward when harvesting with no item.
    /// </summary>
    [SerializeField] private float punchingOffset = 0.3f;

    private readonly bool oneHitAnimation = true;

    /// <summary>
    /// Names of the clip slots on the player's AnimatorOverrideController that OnConfirm replaces.
    /// </summary>
    private string buildUpAnimation = "Use_Transition_In", animationToOverride = "Use_Loop", windDownAnimation = "Use_Transition_Out";

    [SerializeField] private EventReference onGetItemSFX, onHitSFX, onDestroySFX, onPutItemAwaySFX;

    /// <summary>
    /// Remaining harvest passes. Zero or below means fully harvested, which hides the prompts,
    /// selects the destroy feedback and is saved.
    /// </summary>
    public int healthPoint;
    private Coroutine gatheringCoroutine;
    private Sequence barFilling;
    private ItemObject usingItem;
    private ItemQuantityCombo itemToAdd;
    private Interactable objectInteractable;
    private GameObject indicators;

    /// <summary>
    /// Kept between saves so that dayGathered carries over from one RecordData call to the next.
    /// </summary>
    private HarvestableData h_data = new HarvestableData();

    public int Health { get { return healthPoint; } }

    public override void OnEnable()
    {
        base.OnEnable();
        objectInteractable = GetComponentInChildren<Interactable>();
        QuestIndicatorManager questManager = GetComponentInChildren<QuestIndicatorManager>();
        if(questManager != null)
        {
            indicators = questManager.gameObject;
        }

        // An already depleted object goes straight into its gathered look when enabled.
        if(healthPoint <= 0)
        {
            GetComponent<Animator>().SetTrigger("AlreadyGathered");
        }
    }

    /// <summary>
    /// Interaction is allowed only while the player is in the NORMAL state and not crouched.
    /// </summary>
    public bool IsInteractable() => PlayerController.Instance.CharacterState == CharacterController2D.State.NORMAL && !PlayerController.Instance.IsCrouched;

    public void OnInteract()
    {
        if (onGetItemSFX.IsNull)
        {
            onGetItemSFX = RuntimeManager.PathToEventReference("event:/Actions/Tools/Picking Item From Bag");
        }

        if(onPutItemAwaySFX.IsNull)
        {
            onPutItemAwaySFX = RuntimeManager.PathToEventReference("event:/Actions/Tools/Putting Item Into Bag");
        }

        // Movement stops before any check, so the player halts even when an error alert follows.
        PlayerController.Instance.StopMovement();

        //Already fully harvested
        if (healthPoint <= 0)
        {
            string localizedErrorText = DialogueManager.GetLocalizedText("Already_Harvested_Text");
            WorldUIManager.Instance.AddAlertToShow(localizedErrorText, null, Alert.AlertType.ERROR);
            return;
        }

        //No room for the item to gather
        itemToAdd = GetItemToGather();
        // The rolled stack is stored in itemToAdd, so this check and the first AddItem use the
        // same item and quantity.
        if (!GameManager.Instance.PlayerInventory.CheckInventoryForSpace(itemToAdd.item, itemToAdd.quantity))
        {
            string localizedErrorText = DialogueManager.GetLocalizedText("Inventory_Full_Error_Text");
            WorldUIManager.Instance.AddAlertToShow(localizedErrorText, null, Alert.AlertType.ERROR);
            return;
        }

        ItemSelector itemSelector = WorldUIManager.Instance.ItemSelector;

        // SetItems returns how many candidates it placed in the selector. Zero shows an error,
        // exactly one is used at once without opening the selector, and more opens the selector
        // for a choice.
        int itemsFound = itemSelector.SetItems(requiredItem, itemLevelRequired);

        if(itemsFound == 0)
        {
            string itemTypeText = DialogueManager.GetLocalizedText(requiredItem.ToString() + "_Text");
            // A lookup that returns its own key is treated as a missing translation, and the
            // generic item text is used instead.
            if(itemTypeText == requiredItem.ToString() + "_Text")
            {
                itemTypeText = DialogueManager.GetLocalizedText("DEFAULT_ITEM_Text");
            }

            string localizedErrorText = DialogueManager.GetLocalizedText("Missing_Item_Text").Replace("{TYPE}", DialogueManager.GetLocalizedText(itemTypeText));
            WorldUIManager.Instance.AddAlertToShow(localizedErrorText, null, Alert.AlertType.ERROR);
            return;
        }
        else if(itemsFound <= 1)
        {
            OnConfirm(itemSelector.itemsInSelector[0]);
            return;
        }

        itemSelector.Open(gameObject);
    }

    public void OnConfirm(ItemObject withItem = null)
    {
        // Both the single-item shortcut and a selector choice arrive here, so the selector and the
        // UI state are reset either way before the player switches to USING.
        WorldUIManager.Instance.ItemSelector.Close();

        UIManager.Instance.State = UIManager.UIState.NONE;

        PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.USING);

        usingItem = withItem;

        AnimatorOverrideController overrideAnimator = PlayerController.Instance.Animator.runtimeAnimatorController as AnimatorOverrideController;

        if (usingItem == null)
        {
            // With no item, all three overrides are cleared, so the controller plays its own
            // clips.
            overrideAnimator[buildUpAnimation] = overrideAnimator[animationToOverride] = overrideAnimator[windDownAnimation] = null;
        }
        else
        {
            overrideAnimator[buildUpAnimation] = animations[0];
            overrideAnimator[animationToOverride] = animations[1];
            overrideAnimator[windDownAnimation] = animations[2];
        }

        // Placement runs before the coroutine so the use animations start at the final stand point
        // and facing.
        SetPlayerPosition();

        // The handle is kept so that OnCancel can stop this run.
        gatheringCoroutine = StartCoroutine(GatherCoroutine(overrideAnimator));
    }

    public void OnCancel()
    {
        Debug.Log("lll");
        if (gatheringCoroutine != null)
        {
            StopCoroutine(gatheringCoroutine);
        }
        // Kill(true) completes the bar tween first, so its OnComplete hides the bar and resets the
        // fill to zero.
        barFilling?.Kill(true);

        // Adds one health point back, capped at maxHealth. The prompts and indicators below then
        // show only if some health remains.
        healthPoint += 1;
        if (healthPoint > maxHealth)
        {
            healthPoint = maxHealth;
        }

        objectInteractable.gameObject.SetActive(healthPoint > 0);
        objectInteractable.InteractionButton.SetActive(healthPoint > 0);
        if(indicators != null)
        {
            indicators.SetActive(healthPoint > 0);
        }

        WorldUIManager.Instance.ProgressBar.gameObject.SetActive(false);
        PlayerController.Instance.Animator.SetBool("IsUsingItem", false);
    }

    public void Done(bool itemBroken = false, bool inventoryFull = false)
    {
        objectInteractable.gameObject.SetActive(healthPoint > 0);
        if (indicators != null)
        {
            indicators.SetActive(healthPoint > 0);
        }

        if (healthPoint <= 0)
        {
            // A depleted pickaxe object sends Mined with Ore Wall. Every other required type sends
            // Chopped with Tree.
            PixelCrushers.MessageSystem.SendMessage(this, requiredItem == Item.ItemType.PICKAXE ? "Mined" : "Chopped", requiredItem == Item.ItemType.PICKAXE ? "Ore Wall" : "Tree");
        }

        if (itemBroken)
        {
            // itemBroken is true when the tool's durability reached zero or below during the run.
            GameManager.Instance.PlayerInventory.RemoveItemFromPlayerInventory(usingItem, 0);
        }

        if (!onPutItemAwaySFX.IsNull)
        {
            RuntimeManager.PlayOneShotAttached(onPutItemAwaySFX, gameObject);
        }

        PlayerController.Instance.Animator.SetBool("IsUsingItem", false);
    }

    IEnumerator GatherCoroutine(AnimatorOverrideController overrideAnimator)
    {
        if (!onGetItemSFX.IsNull)
        {
            RuntimeManager.PlayOneShotAttached(onGetItemSFX, gameObject);
        }

        PlayerController.Instance.Animator.SetBool("IsUsingItem", true);

        Transform progressBar = WorldUIManager.Instance.ProgressBar;

        // The bar sits half a unit above the interactable's first child.
        progressBar.position = objectInteractable.transform.GetChild(0).position + new Vector3(0, 0.5f, 0);
        objectInteractable.InteractionButton.SetActive(false);
        Image barFill = progressBar.GetChild(0).GetComponent<Image>();

        // The build-up clip finishes before any health is removed.
        yield return new WaitForSeconds(overrideAnimator[buildUpAnimation].length);

        // Each level the tool has above the requirement removes one hit. For example, 3 base hits
        // with a level 2 tool and required level 1 give 2, while a level 5 tool gives -1, which
        // the clamp raises to 1. With no item, the base count is used.
        int amountOfHitsRequired = usingItem != null ? amountOfHitsForSameLevelItem - (usingItem.itemSO.itemLevel - itemLevelRequired) : amountOfHitsForSameLevelItem;
        amountOfHitsRequired = Mathf.Clamp(amountOfHitsRequired, 1, 5);

        // Space is checked again here because the inventory may have changed since OnInteract.
        bool spaceFound = GameManager.Instance.PlayerInventory.CheckInventoryForSpace(itemToAdd.item, itemToAdd.quantity);

        yield return null;

        // Each pass costs one health point and yields one stack. The loop ends at zero health or
        // when the next rolled stack does not fit.
        while (spaceFound && healthPoint > 0)
        {
            healthPoint -= 1;
            // Completing the previous tween resets the fill before a new one starts.
            barFilling?.Kill(true);

            if (!oneHitAnimation)
            {
                progressBar.gameObject.SetActive(true);
            }

            barFilling = DOTween.Sequence();
            // The fill spans the loop clip length times the hit count. For example, a 0.8 s clip
            // with 2 hits fills over 1.6 s.
            barFilling.Append(barFill.DOFillAmount(1, (overrideAnimator[animationToOverride].length * amountOfHitsRequired))).OnComplete(delegate { progressBar.gameObject.SetActive(false); barFill.fillAmount = 0; });



            if (oneHitAnimation)
            {
                // Durability drops by toolDamage times the hit count in one step before a single
                // loop clip plays. With toolDamage 1 and 2 hits, a pass costs 2 durability.
                if (usingItem != null)
                {
                    usingItem.durability -= toolDamage * amountOfHitsRequired;
                }

                yield return new WaitForSeconds(overrideAnimator[animationToOverride].length);
            }
            else
            {
                //Or play the full animation set (x amount of animations with amount according to amountOfHitsRequired)
                for (int i = 0; i < amountOfHitsRequired; i++)
                {
                    if (usingItem != null)
                    {
                        usingItem.durability -= toolDamage;
                    }
                    yield return new WaitForSeconds(overrideAnimator[animationToOverride].length);
                }
            }

            progressBar.gameObject.SetActive(false);

            AddItem();

            // A fresh stack is rolled for the next pass, and whether it fits decides if the loop
            // continues.
            itemToAdd = GetItemToGather();

            spaceFound = GameManager.Instance.PlayerInventory.CheckInventoryForSpace(itemToAdd.item, itemToAdd.quantity);
        }

        // Runs whether the loop ended by depletion or by a full inventory.
        Done(usingItem != null && usingItem.durability <= 0, false);

        if (healthPoint > 0)
        {
            // The interaction button returns only while more passes remain.
            objectInteractable.InteractionButton.SetActive(true);
        }
    }

    private ItemQuantityCombo GetItemToGather()
    {
        // Random.Range with int bounds excludes the upper bound, so every entry can be picked. An
        // empty list makes the lookup below throw.
        int typeIndex = Random.Range(0, gatherableItems.Count);
        int maxGatherAmount = gatherableItems[typeIndex].quantity;

        // The stack size varies by a quarter of the base, rounded up. Base 10 gives a margin of 3
        // and a stack of 7 to 12, base 4 gives 3 or 4, and base 1 gives 0 or 1.
        int margin = Mathf.CeilToInt(maxGatherAmount / 4f);

        return new ItemQuantityCombo(gatherableItems[typeIndex].item, Random.Range(maxGatherAmount - margin, maxGatherAmount + margin));
    }

    private void SetPlayerPosition()
    {
        Transform playerTransform = PlayerController.Instance.transform;

        if (changePlayerPosition)
        {
            // Stand points use the first and last playerPositions at the player's current height
            // with z set to 0. With no item they move outward by punchingOffset.
            Vector3 LeftPos = new Vector3(usingItem == null ? playerPositions[0].position.x - punchingOffset : playerPositions[0].position.x, playerTransform.position.y, 0),
                RightPos = new Vector3(usingItem == null ? playerPositions[playerPositions.Length - 1].position.x + punchingOffset : playerPositions[playerPositions.Length - 1].position.x,
                playerTransform.position.y, 0);

            // A point counts as standable when a downward ray within AllowedDropHeight hits
            // MainCollisionMask.
            bool canRayCastLeft = Physics2D.Raycast(LeftPos, Vector2.down, PlayerController.Instance.AllowedDropHeight, PlayerController.Instance.MainCollisionMask),
                canRayCastRight = Physics2D.Raycast(RightPos, Vector2.down, PlayerController.Instance.AllowedDropHeight, PlayerController.Instance.MainCollisionMask);

            // The player stays on their current side of midPoint if it has ground. Otherwise they
            // move to the other side, which is not checked.
            if (playerTransform.position.x <= midPoint.position.x)
            {
                playerTransform.position = canRayCastLeft ? LeftPos : RightPos;
            }
            else
            {
                playerTransform.position = canRayCastRight ? RightPos : LeftPos;
            }
        }

        if (changePlayerRotation)
        {
            // Facing uses the position after any move. Left of midPoint keeps the identity
            // rotation, and right is turned 180 degrees around Y.
            if (playerTransform.position.x <= midPoint.position.x)
            {
                playerTransform.rotation = Quaternion.identity;
            }
            else
            {
                playerTransform.rotation = Quaternion.Euler(0, 180, 0);
            }
        }
    }

    private void AddItem()
    {
        GameManager.Instance.PlayerInventory.AddItemToPlayerInventory(itemToAdd.item, itemToAdd.quantity, 0, -1);
    }

    public void GetHit(Item hitBy = null, bool strongAttack = false)
    {
        // Health is only read here, so a hit changes sound and animation but not health.
        bool harvested = healthPoint <= 0;

        if (playDestroyAndHitConcurrently)
        {
            if (!onHitSFX.IsNull)
            {
                RuntimeManager.PlayOneShotAttached(onHitSFX, gameObject);
            }

            if (harvested && !onDestroySFX.IsNull)
            {
                RuntimeManager.PlayOneShotAttached(onDestroySFX, gameObject);
            }
        }
        else
        {
            if (!onHitSFX.IsNull)
            {
                // Once harvested, the destroy sound replaces the hit sound. Nothing plays when
                // onHitSFX is empty, even if a destroy sound is set.
                RuntimeManager.PlayOneShotAttached(harvested && !onDestroySFX.IsNull ? onDestroySFX : onHitSFX, gameObject);
            }
        }

        GetComponent<Animator>().SetTrigger(harvested ? "Gathered" : "Hit");
    }

    public bool CanBeHit() => true;

    public override string RecordData()
    {
        h_data.health = healthPoint;
        h_data.wasGathered = healthPoint <= 0;

        if (h_data.wasGathered)
        {
            // The day is stamped only on the first save after depletion, so later saves keep the
            // original day.
            if (h_data.dayGathered == 0)
            {
                h_data.dayGathered = GameManager.Instance.DaysSinceStart;
            }
        }

        return SaveSystem.Serialize(h_data);
    }

    public override void ApplyData(string s)
    {
        // h_data is passed as the fallback object. A null result leaves the current state
        // unchanged.
        HarvestableData data = SaveSystem.Deserialize<HarvestableData>(s, h_data);

        if (data == null)
        {
            return;
        }

        h_data = data;

        if (h_data.wasGathered)
        {
            //Came from an interior or has left this exterior a for a bit
            bool leftLocation = h_data.dayGathered != GameManager.Instance.DaysSinceStart;
            // For example, an object gathered on day 5 and loaded on day 6 returns to full health
            // and its day is cleared. Loaded again on day 5, it stays at zero.
            healthPoint = leftLocation ? maxHealth : 0;

            //Reset the day to when it was originally cut, so that if never left the location, it will reset as soon as a new day passes
            if (leftLocation)
            {
                h_data.dayGathered = 0;
            }

        }
        else
        {
            // Saved values of 0 and maxHealth both load as maxHealth. Any other value restores a
            // partly harvested state.
            if (h_data.health != 0 && h_data.health != maxHealth)
            {
                healthPoint = h_data.health;
            }
            else
            {
                healthPoint = maxHealth;
            }
        }
    }
}
