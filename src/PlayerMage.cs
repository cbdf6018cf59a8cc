/*
 * Drives the mage villager's two services: enchanting donated items and an overnight research
 * incantation. OnDonate either swaps an item for a special enchantment result or rebuilds its
 * durability and marks it enchanted; ButtonInteractability decides which items may be offered.
 * StartResearchIncantation walks the mage into its house and records the day in a static. When
 * LateUpdate sees a later day past hour 8, it mails a recipe and walks the mage back out. SetMage
 * finds the house whenever buildings change, and restores the inside-the-house pose if research
 * was under way when the scene loaded.
 */
using DG.Tweening;
using FMODUnity;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using System.Collections;
using System.Linq;
using UnityEngine;

public class PlayerMage : NPCItemRecipient
{
    [Header("Player Mage")]
    [SerializeField] private EventReference OnEnchantingSFX;

    [Space]
    [SerializeField] private Building requiredBuilding;
    [SerializeField] private SpecialEnchantment[] specialEnchantments;

    [Space]
    [SerializeField] private int sortingOrderDuringIncantation;
    [SerializeField] private float timeToEnterDoor;
    [SerializeField] private float timeToHideAfterDoor;

    /// <summary>
    /// Static, so research in progress survives scene loads; CheckEndIncantation uses it to restore
    /// the pose.
    /// </summary>
    public static int DayResearchStarted = -1;

    private NPCMovementController mage;
    private NPCAgent mageAgent;

    private GameObject houseEntrance;
    private Animator houseDoor;

    private BuildingZone mageZone;
    private BuildingLocation mageHouse;

    public override void OnEnable()
    {
        mage = GetComponent<NPCMovementController>();
        mageAgent = GetComponent<NPCAgent>();
        base.OnEnable();

        Lua.RegisterFunction("StartResearchIncantation", this, SymbolExtensions.GetMethodInfo(() => StartResearchIncantation()));
        Lua.RegisterFunction("GetMageLevel", this, SymbolExtensions.GetMethodInfo(() => GetMageLevel()));

        BuildingZone.OnUpdatedBuilding += SetMage;

        // Outside a scene whose name contains "Player", the component disables itself, so
        // LateUpdate never ends research there.
        if (SceneHandler.GetCurrentScene().name.Contains("Player"))
        {
            SetMage();
        }
        else
        {
            enabled = false;
        }
    }

    public override void OnDisable()
    {
        base.OnDisable();

        Lua.UnregisterFunction("StartResearchIncantation");
        Lua.UnregisterFunction("GetMageLevel");

        BuildingZone.OnUpdatedBuilding -= SetMage;
    }

    private void LateUpdate()
    {
        // Only the day of the week is compared, so research ends the morning after it began.
        // Clearing the day first keeps the exit coroutine from starting again on later frames.
        if (TimeManager.Instance.TimeOfDay > 8 && DayResearchStarted != -1 && GameManager.Instance.DayOfTheWeek != DayResearchStarted)
        {
            DayResearchStarted = -1;

            StartCoroutine(ExitHouseCoroutine());
        }
    }

    public int GetMageLevel()
    {
        return PlayerVillageManager.GetExtraBuildingLevel(requiredBuilding);
    }

    private void SetMage()
    {
        if (PlayerVillageManager.Village != null)
        {
            foreach (BuildingZone zone in PlayerVillageManager.Village.Zones)
            {
                // Uses the first zone whose linked building is the required one at level 1 or
                // higher.
                if (zone.LinkedBuilding == null || zone.BuildingLevel <= 0 || zone.LinkedBuilding != requiredBuilding) { continue; }

                mageZone = zone;
                mageHouse = zone.GetComponentInChildren<BuildingLocation>();
                // The house must have children named "Position" and "House Door".
                houseEntrance = mageHouse.transform.Find("Position").gameObject;
                houseDoor = mageHouse.transform.Find("House Door").GetComponent<Animator>();
                break;
            }
        }

        CheckEndIncantation();
    }

    public override void OnDonate(ItemObject withItem)
    {
        InteractingWith = null;

        UIManager.Instance.CurrentWindow.CloseUI();

        // Special enchantments take priority: a matching item is removed and the result is added
        // with the same stack count.
        SpecialEnchantment specialEnchantment = specialEnchantments.FirstOrDefault(x => x.itemToEnchant == withItem.itemSO);
        if (specialEnchantment != null)
        {
            int quantity = withItem.stackQuantity;
            GameManager.Instance.PlayerInventory.RemoveItemFromPlayerInventory(withItem, 0);
            GameManager.Instance.PlayerInventory.AddItemToPlayerInventory(specialEnchantment.result, quantity);
        }
        else
        {
            // Example: base durability 100 with a positive quality index gives 100 × 1.5 × 1.15 =
            // 172.5, which becomes both current and maximum durability.
            float qualityBonus = 1;
            if (withItem.qualityIndex != 0)
            {
                qualityBonus = withItem.qualityIndex < 0 ? 0.5f : 1.5f;
            }

            withItem.durability = withItem.maxDurability = withItem.itemSO.baseDurability * qualityBonus * 1.15f;
            withItem.enchanted = true;
        }

        if (!OnEnchantingSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(OnEnchantingSFX);
        }

        PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.CONVERSATION);

        MessageSystem.SendMessage(this, "Gave Item", gameObject.name);

        Sequencer.Message("GaveItem");
    }

    public override bool ButtonInteractability(ItemButton itemButton)
    {
        foreach (SpecialEnchantment specialEnchantment in specialEnchantments)
        {
            if (itemButton.LinkedItem.itemSO == specialEnchantment.itemToEnchant)
            {
                return true;
            }
        }
        // Items with a special enchantment pass even if already enchanted; other items must be
        // unenchanted and of one of these types.
        if (!itemButton.LinkedItem.enchanted && itemButton.LinkedItem.itemSO.itemType is Item.ItemType.AXE or Item.ItemType.PICKAXE or Item.ItemType.EQUIPMENT or Item.ItemType.BLADE or Item.ItemType.HAMMER or Item.ItemType.OBJECT)
        {
            return true;
        }

        return false;
    }

    public void StartResearchIncantation()
    {
        StartCoroutine(ResearchIncantationCoroutine());
    }

    private void CheckEndIncantation()
    {
        if (DayResearchStarted == -1) { return; }

        // Recreates the end state of ResearchIncantationCoroutine: two units left of the door,
        // incantation sorting order, lights on, agent and interaction off.
        mage.transform.position = houseDoor.transform.position - new Vector3(2f, 0, 0);
        mage.SpriteRenderer.sortingOrder = sortingOrderDuringIncantation;
        mageHouse.transform.Find("Lights").gameObject.SetActive(true);
        mageAgent.enabled = false;
        mageAgent.Interactable.gameObject.SetActive(false);
    }

    private IEnumerator ResearchIncantationCoroutine()
    {
        yield return new WaitForSeconds(0.1f);

        // The day is recorded before the village check, so research still completes and mails a
        // recipe outside the village.
        DayResearchStarted = GameManager.Instance.DayOfTheWeek;

        if (PlayerVillageManager.Village == null) { yield break; }

        mageAgent.Interactable.gameObject.SetActive(false);
        mageAgent.enabled = false;

        // Steps toward the entrance with a 0.1 tolerance once per physics step until MoveTowards
        // reports arrival.
        bool atEntrance = mage.MoveTowards(houseEntrance, 0.1f);
        while (!atEntrance)
        {
            atEntrance = mage.MoveTowards(houseEntrance, 0.1f);

            yield return new WaitForFixedUpdate();
        }

        mage.StopMovement();
        // Vertical gravity is off while DOTween moves the mage; ExitHouseCoroutine turns it back
        // on.
        mage.DisableVerticalGravity();
        mage.FaceDirection("left");
        houseDoor.SetTrigger("Open");

        mage.transform.DOMove(houseDoor.transform.position, timeToEnterDoor);
        mage.Animator.SetBool("IsMoving", true);

        yield return new WaitForSeconds(timeToEnterDoor);

        mage.SpriteRenderer.sortingOrder = sortingOrderDuringIncantation;
    
        houseDoor.SetTrigger("Close");

        // Ends two units left of the door, the same spot CheckEndIncantation uses after a reload.
        mage.transform.DOMoveX(houseDoor.transform.position.x - 2, timeToHideAfterDoor);
        mageHouse.GetComponentInChildren<ActivationFadeObject>(true).Activate(true);
    }

    private IEnumerator ExitHouseCoroutine()
    {
        yield return new WaitForSeconds(0.25f);

        DayResearchStarted = -1;
        // The recipe is mailed even when the village isn't loaded; nothing is sent when
        // GetUsefulRecipe returns null.
        Item usefulRecipe = BlacksmithManager.GetUsefulRecipe("", "");
        if (usefulRecipe != null)
        {
            Mailbox.EnqueueMail(usefulRecipe);
        }

        if (PlayerVillageManager.Village == null) { yield break; }

        mage.DisableVerticalGravity();
        houseDoor.SetTrigger("Open");
        mageHouse.GetComponentInChildren<ActivationFadeObject>(true).Activate(false);
        mage.Animator.SetBool("IsMoving", true);
        mage.FaceDirection("right");

        mage.transform.DOMoveX(houseDoor.transform.position.x, timeToHideAfterDoor);

        yield return new WaitForSeconds(timeToHideAfterDoor);

        // Reverses the entry: default sorting order after passing the door, then a walk to the
        // entrance over timeToEnterDoor.
        mage.SpriteRenderer.sortingOrder = mage.DefaultSortingOrder;

        mage.transform.DOMove(houseEntrance.transform.position, timeToEnterDoor);
        
        yield return new WaitForSeconds(timeToEnterDoor);

        mage.ReactivateVerticalGravity();
        mage.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
        houseDoor.SetTrigger("Close");
        mage.Animator.SetBool("IsMoving", false);
        // Interaction comes back only at the very end, so the mage can't be talked to mid-exit.
        mageAgent.enabled = true;
        mageAgent.Interactable.gameObject.SetActive(true);
    }
}

[System.Serializable]
public class SpecialEnchantment
{
    public Item itemToEnchant;
    public Item result;
}
