/*
 * Runs a tool-based breaking interaction. OnInteract asks the world item selector for items of the
 * required type and level, then shows a missing-item alert, opens the selector, or calls OnConfirm
 * directly with the single match. OnConfirm loads the player's use clips into the override
 * controller, moves the player beside the object and starts GatherCoroutine. The coroutine spends
 * healthPoint one round at a time, filling the shared progress bar and wearing down the item's
 * durability, then calls Done. GetHit reads the same counters to choose between the Hit and Break
 * animations, and OnCancel stops a round early.
 */
using System.Collections;
using DG.Tweening;
using FMODUnity;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

[RequireComponent(typeof(DestructibleSaver), typeof(CallSaveMethodsOnEvent))]
public class Breakable : AIUsable, IUsable, IHittable, IHidingSpot
{
    [Header("Player Animations")]
    [Tooltip(
        "Player-Only - Size of the array should be 3 because there is always 3 animations: get item out, use item, put item away.")]
    [SerializeField]
    protected AnimationClip[] animations;

    /// <summary>
    /// These are the state clip names in the player's override controller. OnConfirm replaces them
    /// with animations[0..2], and GatherCoroutine reads their lengths for its timing.
    /// </summary>
    protected string buildUpAnimation = "Use_Transition_In";
    protected string animationToOverride = "Use_Loop";
    protected string windDownAnimation = "Use_Transition_Out";

    [Header("Breakable Wall Info")]
    [SerializeField]
    private Item.ItemType requiredItem;

    [SerializeField]
    private int itemLevelRequired;

    [Space]
    [SerializeField]
    private Item[] itemsHiddenInside;

    [Space]
    [SerializeField]
    private int maxHealth;

    [Space]
    [SerializeField]
    private GameObject optionalItemHidden;

    [Header("Positions Information")]
    [SerializeField]
    private bool changePlayerPosition;
    [SerializeField]
    private bool changePlayerRotation;

    [SerializeField]
    private Transform midPoint;

    [Tooltip("Index 0 is the left position, Index 1 is the right")]
    [SerializeField]
    private Transform[] playerPositions;

    [Header("Animation")]
    [SerializeField]
    private SpriteRenderer backgroundMask;
    [SerializeField]
    private bool fallAnimationOnLastHit;

    [SerializeField]
    private EventReference onGetItemSFX;

    [SerializeField]
    private EventReference onHitSFX;

    [SerializeField]
    private EventReference onDestroySFX;

    [SerializeField]
    private EventReference onPutItemAwaySFX;

    /// <summary>
    /// The number of hit rounds left before the object breaks. It is refilled to maxHealth on every
    /// OnEnable and lowered by one at the start of each round in GatherCoroutine.
    /// </summary>
    private int healthPoint;

    /// <summary>
    /// The number of swings left in the current round. GetHit reads it and only plays Break once
    /// both this and healthPoint reach zero.
    /// </summary>
    private int hitsRemaining;

    [Tooltip("How much points of durability this gatherable object takes away from the item used.")]
    [SerializeField]
    private int toolDamage = 1;

    [SerializeField]
    private int amountOfHitsForSameLevelItem = 3;

    private Coroutine gatheringCoroutine;
    private Sequence barFilling;
    private ItemObject usingItem;
    private ItemQuantityCombo itemToAdd;
    private Interactable objectInteractable;
    private GameObject indicators;

    protected override void OnEnable()
    {
        healthPoint = maxHealth;

        // Done, OnCancel and the coroutine use this child Interactable without a null check.
        objectInteractable = GetComponentInChildren<Interactable>();
        QuestIndicatorManager indicatorManager = GetComponentInChildren<QuestIndicatorManager>();

        if (indicatorManager != null)
        {
            indicators = indicatorManager.gameObject;
        }

        base.OnEnable();
    }

    public virtual void OnInteract()
    {
        // If no sound was assigned in the inspector, a fixed FMOD event path is used, so the get
        // and put-away sounds always have a value after the first interaction.
        if (onGetItemSFX.IsNull)
        {
            onGetItemSFX = RuntimeManager.PathToEventReference("event:/Actions/Tools/Picking Item From Bag");
        }

        if (onPutItemAwaySFX.IsNull)
        {
            onPutItemAwaySFX = RuntimeManager.PathToEventReference("event:/Actions/Tools/Putting Item Into Bag");
        }

        PlayerController.Instance.StopMovement();
        ItemSelector selector = WorldUIManager.Instance.ItemSelector;

        //NOTE: Check if items can be used, if not display warning.
        int itemsFound = selector.SetItems(requiredItem, itemLevelRequired);
        if (itemsFound == 0) //NOTE: No valid items
        {
            string itemName = DialogueManager.GetLocalizedText(requiredItem.ToString() + "_Text");
            // GetLocalizedText returned the key itself, which is taken to mean that no translation
            // exists, so the generic item name is used.
            if (itemName == requiredItem.ToString() + "_Text") //NOTE: No localised text found for enum
            {
                itemName = DialogueManager.GetLocalizedText("DEFAULT_ITEM_Text");
            }

            string alert = DialogueManager.GetLocalizedText("Missing_Item_Text");
            // The {TYPE} placeholder in the alert template is replaced with the item name.
            alert = alert.Replace("{TYPE}", DialogueManager.GetLocalizedText(itemName));
            WorldUIManager.Instance.AddAlertToShow(alert, null, Alert.AlertType.ERROR);
        }
        else if (itemsFound > 1) //NOTE: More than one item
        {
            // The selector is opened with this object, and the player's choice arrives later
            // through OnConfirm.
            selector.Open(gameObject);
        }
        else //NOTE: One item
        {
            // With only one candidate there is nothing to choose, so it is used at once.
            OnConfirm(selector.itemsInSelector[0]);
        }
    }

    //NOTE: Called from Button
    public virtual void OnConfirm(ItemObject withItem = null)
    {
        WorldUIManager.Instance.ItemSelector.Close();
        UIManager.Instance.State = UIManager.UIState.NONE;
        PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.USING);

        usingItem = withItem;

        AnimatorOverrideController overrideAnimator =
            PlayerController.Instance.Animator.runtimeAnimatorController as AnimatorOverrideController;
        if (usingItem == null)
        {
            // With no item, all three override slots are cleared instead of filled.
            overrideAnimator[buildUpAnimation] = overrideAnimator[animationToOverride] =
                overrideAnimator[windDownAnimation] = null;
        }
        else
        {
            //NOTE: Populates overrideAnimator with correct animation clips.
            overrideAnimator[buildUpAnimation] = animations[0];
            overrideAnimator[animationToOverride] = animations[1];
            overrideAnimator[windDownAnimation] = animations[2];
        }

        // The player is placed and turned before the coroutine starts, so the build-up animation
        // plays at the final spot.
        SetPlayerPosition();
        gatheringCoroutine = StartCoroutine(GatherCoroutine(overrideAnimator));
    }

    /// <summary>
    /// Stops an in-progress break. Kill(true) completes the bar tween so its OnComplete hides the
    /// bar and empties the fill. The point taken at the start of the interrupted round is then
    /// given back, capped at maxHealth.
    /// </summary>
    public virtual void OnCancel()
    {
        if (gatheringCoroutine != null)
        {
            StopCoroutine(gatheringCoroutine);
        }
        barFilling?.Kill(true);
        // For example, with maxHealth 3, cancelling during the first round turns 2 back into 3, so
        // a partly struck object stays whole.
        healthPoint++;
        if (healthPoint > maxHealth)
        {
            healthPoint = maxHealth;
        }

        // The interaction prompt and quest indicators stay visible only while the object still has
        // health.
        objectInteractable.gameObject.SetActive(healthPoint > 0);
        objectInteractable.InteractionButton.SetActive(healthPoint > 0);
        if (indicators != null)
        {
            indicators.SetActive(healthPoint > 0);
        }

        WorldUIManager.Instance.ProgressBar.gameObject.SetActive(false);

        if (!onPutItemAwaySFX.IsNull)
        {
            RuntimeManager.PlayOneShotAttached(onPutItemAwaySFX, gameObject);
        }

        PlayerController.Instance.Animator.SetBool("IsUsingItem", false);
    }

    public bool IsInteractable()
    {
        return true;
    }

    /// <summary>
    /// Finishes a break after the loop ends. It hides the interactable if health is gone,
    /// broadcasts "Broke" with the object's name through the message system, and removes the used
    /// item from the inventory when itemBroken is true.
    /// </summary>
    public void Done(bool itemBroken = false, bool inventoryFull = false)
    {
        objectInteractable.gameObject.SetActive(healthPoint > 0);
        if (indicators != null)
        {
            indicators.SetActive(healthPoint > 0);
        }

        if (healthPoint <= 0)
        {
            MessageSystem.SendMessage(this, "Broke", gameObject.name);
        }

        if (itemBroken)
        {
            GameManager.Instance.PlayerInventory.RemoveItemFromPlayerInventory(usingItem, 0);
        }

        if (!onPutItemAwaySFX.IsNull)
        {
            RuntimeManager.PlayOneShotAttached(onPutItemAwaySFX, gameObject);
        }

        PlayerController.Instance.Animator.SetBool("IsUsingItem", false);
    }

    /// <summary>
    /// Drives the whole break. It waits for the build-up clip, works out how many swings each round
    /// needs, then loops until healthPoint reaches zero. Each round ends up costing durability once
    /// per swing.
    /// </summary>
    private IEnumerator GatherCoroutine(AnimatorOverrideController overrideAnimator)
    {
        if (!onGetItemSFX.IsNull)
        {
            RuntimeManager.PlayOneShotAttached(onGetItemSFX, gameObject);
        }

        PlayerController.Instance.Animator.SetBool("IsUsingItem", true);

        Transform progressBar = WorldUIManager.Instance.ProgressBar;
        // The shared world progress bar is placed half a unit above the Interactable's first
        // child.
        progressBar.position = objectInteractable.transform.GetChild(0).position + new Vector3(0, 0.5f, 0);
        objectInteractable.InteractionButton.SetActive(false);
        Image barFill = progressBar.GetChild(0).GetComponent<Image>();

        //NOTE: play buildup animation
        yield return new WaitForSeconds(overrideAnimator[buildUpAnimation].length);

        // Better tools need fewer swings. For example, with 3 swings for a same-level item, an
        // item of level 4 against a required level of 2 gives 3 − (4 − 2) = 1. The clamp keeps the
        // result between 1 and 5.
        int amountOfHitsRequired = usingItem != null
            ? amountOfHitsForSameLevelItem - (usingItem.itemSO.itemLevel - itemLevelRequired)
            : amountOfHitsForSameLevelItem;
        amountOfHitsRequired = Mathf.Clamp(amountOfHitsRequired, 1, 5);
        yield return null;

        // Nothing inside the loop stops it early, so one interaction runs until health reaches
        // zero unless OnCancel stops the coroutine.
        while (healthPoint > 0)
        {
            hitsRemaining = amountOfHitsRequired;
            //NOTE: Each hit by the player decreases the bar by 1
            healthPoint--;
            barFilling?.Kill(true);
            progressBar.gameObject.SetActive(true);
            // Any previous tween is completed first. The new one fills the bar from its current
            // amount to full over the loop clip length times the swing count, matching the round's
            // duration.
            barFilling = DOTween.Sequence();
            //NOTE: Fill Bar is thrust here
            barFilling.Append(barFill.DOFillAmount(1,
                      overrideAnimator[animationToOverride].length * amountOfHitsRequired))
                  .OnComplete(() =>
                  {
                      progressBar.gameObject.SetActive(false);
                      barFill.fillAmount = 0;
                  })
                  ;
            // hitsRemaining is lowered before each wait, so during the last swing of the last
            // round both counters are zero and GetHit plays Break.
            for (int i = 0; i < amountOfHitsRequired; i++)
            {
                hitsRemaining--;
                if (usingItem != null)
                {
                    usingItem.durability -= toolDamage;
                }
                yield return new WaitForSeconds(overrideAnimator[animationToOverride].length);
            }

            progressBar.gameObject.SetActive(false);
        }

        // The item counts as broken when its durability has dropped to zero or below after all the
        // swings.
        Done((usingItem != null && usingItem.durability <= 0));
        if (healthPoint > 0)
        {
            objectInteractable.InteractionButton.SetActive(true);
        }
    }

    private IEnumerator FillBar(Transform barFill, float totalTime)
    {
        float timeElapsed = 0;

        while (timeElapsed <= totalTime)
        {
            barFill.localScale = new Vector3(timeElapsed / totalTime, 1, 1);
            timeElapsed += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Snaps the player to the first or last entry of playerPositions. The choice depends on
    /// whether the player stands at or left of midPoint, or right of it. The player is then turned
    /// to face inward.
    /// </summary>
    private void SetPlayerPosition()
    {
        Transform player = PlayerController.Instance.transform;

        if (changePlayerPosition)
        {
            float leftX = playerPositions[0].position.x;
            float rightX = playerPositions[playerPositions.Length - 1].position.x;
            float offset = 0;
            if (player.position.x <= midPoint.position.x)
            {
                player.position = new Vector3(leftX - offset, player.position.y, player.position.z);
            }
            else
            {
                player.position = new Vector3(rightX + offset, player.position.y, player.position.z);
            }
        }

        if (changePlayerRotation)
        {
            if (player.position.x <= midPoint.position.x)
            {
                player.rotation = Quaternion.identity;
            }
            else
            {
                player.rotation = Quaternion.Euler(0, 180, 0);
            }
        }
    }

    /// <summary>
    /// Plays feedback for one hit. A strike counts as final only when both the round and the health
    /// counters are exhausted. Only then does the background mask fade out over 0.25 s and the
    /// destroy sound play on top of the hit sound.
    /// </summary>
    public void GetHit(Item hitBy = null, bool strongAttack = false)
    {
        bool noHealthLeft = hitsRemaining <= 0 && healthPoint <= 0;
        GetComponent<Animator>().SetTrigger(noHealthLeft ? "Break" : "Hit");

        if (noHealthLeft && backgroundMask != null)
        {
            backgroundMask.DOFade(0, 0.25f);
        }

        if (!onHitSFX.IsNull)
        {
            RuntimeManager.PlayOneShotAttached(onHitSFX, gameObject);
        }

        if (noHealthLeft)
        {
            if (!onDestroySFX.IsNull)
            {
                RuntimeManager.PlayOneShotAttached(onDestroySFX, gameObject);
            }
        }
    }

    public bool CanBeHit()
    {
        return true;
    }

    public GameObject GetWorldItemHidden()
    {
        return optionalItemHidden;
    }
}
