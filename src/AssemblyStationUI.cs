/*
 * Runs a crafting station with a 3x3 assembly grid placed above the player's inventory grid, where
 * item stacks move between the two grids through a single held button, `StorageUI.ItemHeld`. A
 * press-and-release on the main interaction moves whole stacks, and a short release on the second
 * interaction moves single units. Holding the second interaction checks the grid against every
 * item's `recipeToAssemble`, animates the ingredients around a circle while a fill image grows,
 * shows the result through `FireReveal`, and then spends energy and removes the ingredients.
 * `AutomaticallyFillGrid` moves inventory items into the cells of a chosen recipe, and the static
 * `FillingGrid` flag blocks player input while it runs. Closing the UI returns everything on the
 * grid to the player inventory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FMOD.Studio;
using FMODUnity;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AssemblyStationUI : InventoryBasedStationUI
{
	/// <summary>
	/// Indexed as [row, column]. It is filled in `OnEnable` from the children of
	/// `assemblySlotParent`, and every lookup in this class uses the (y, x) order of a `gridPos`.
	/// </summary>
	public StorageSlot[,] AssemblyGrid { get; private set; }

	public Transform AssemblyButtonParent => assemblyButtonParent;

	public StorageSlot[,] InventoryGrid => grid;

	public Transform InventoryButtonParent => buttonParent;

	/// <summary>
	/// Stays true from the moment a valid recipe is found during the second hold until the craft
	/// finishes or the hold is released. While it is true, `SelectItem` and `DeselectItem` ignore
	/// input.
	/// </summary>
	public bool IsPuttingItemTogether => hasPerformedSecondHold;

	[Space]
	[SerializeField]
	private Transform assemblySlotParent;

	[SerializeField]
	private Transform assemblyButtonParent;

	[Space]
	[SerializeField]
	private Image confirmFillImage;

	[SerializeField]
	private Image animationParent;

	[SerializeField]
	private TextMeshProUGUI assemblyInstructions;

	[SerializeField]
	private TextMeshProUGUI bulkInstructions;

	[SerializeField]
	private GameObject linkedCodexInstruction;

	[Space]
	[SerializeField]
	private TextMeshProUGUI itemNameText;

	private ItemButton lastSelectedButton;

	/// <summary>
	/// Target alpha for the `animationParent` backdrop during the assembly animation.
	/// `FadeAnimationBackground` takes it back to zero.
	/// </summary>
	[SerializeField]
	private float animationBackgroundFade = 0.5f;

	[Space]
	[SerializeField]
	private Item tutorialItem;

	[Space]
	[SerializeField]
	private EventReference OnDropInAssemblySFX;

	[SerializeField]
	private EventReference OnDropInInventorySFX;

	[SerializeField]
	private EventReference OnAssemblingSFX;

	/// <summary>
	/// Shared by the assembly animation and `FadeAnimationBackground`. The latter kills any running
	/// fill before starting its own fade, so the two tweens never fight over the image.
	/// </summary>
	private Sequence buttonFillSequence;

	/// <summary>
	/// Set by `SecondHoldInteraction`, read by `RemoveItems` to know how many units each ingredient
	/// loses, and cleared by `StartCrafting`.
	/// </summary>
	private List<ItemObject> itemsToCraft;

	/// <summary>
	/// Created fresh on each start and released on each stop in `PlayAssemblingSFX`, so starts and
	/// stops must come in pairs.
	/// </summary>
	private EventInstance assemblingSfxInstance;

	/// <summary>
	/// Static, so the value is shared by every instance of this UI. It is true only while
	/// `AutomaticallyFillGrid` runs, it gates item moves and both interactions, and `CloseUI`
	/// resets it.
	/// </summary>
	public static bool FillingGrid;

	public override bool ButtonInteractability(ItemButton button)
	{
		// Every button stays interactable at this station, whatever its item type.
		return true;
	}

	public override void OnEnable()
	{
		base.OnEnable();
		// Only the backdrop's alpha is zeroed, so it stays invisible until the assembly animation
		// fades it in.
		animationParent.color = new Color(animationParent.color.r, animationParent.color.g, animationParent.color.b, 0f);
		if (AssemblyGrid == null)
		{
			// The array is allocated once and refilled on every enable.
			AssemblyGrid = new StorageSlot[3, 3];
		}
		for (int i = 0; i < 3; i++)
		{
			for (int j = 0; j < 3; j++)
			{
				// Slot children are laid out row-major. Child 5, for example, maps to row 1,
				// column 2, and its `gridPos` is stored as (x = column, y = row). The parent must
				// have at least nine children.
				StorageSlot component = assemblySlotParent.GetChild(j + i * 3).GetComponent<StorageSlot>();
				component.Slot.gridPos = new Vector2(j, i);
				AssemblyGrid[i, j] = component;
			}
		}
		assemblyInstructions.text = DialogueManager.GetLocalizedText("Assembly_Instructions_Short_Text");
		bulkInstructions.text = DialogueManager.GetLocalizedText("Assembly_Bulk_Instructions_Text");
		// Bulk instructions appear only from the same forge level at which `SetQuantity` starts
		// crafting more than one item.
		bulkInstructions.gameObject.SetActive(currentForgeLevel >= levelToBulk);
		linkedCodexInstruction.SetActive(true);
		UpdateItemNameText(null);
	}

	public override void FirstFrameSetup()
	{
		base.FirstFrameSetup();
		UIManager.Instance.ToggleOnScreenUI(on: false, partial: false);
	}

	/// <summary>
	/// Closing happens in stages. If an item is held, this call only puts it back and the UI stays
	/// open. While the fire reveal is showing, nothing happens. Otherwise any running assembly is
	/// cancelled and the grid contents go back to the inventory before the base class closes the
	/// UI.
	/// </summary>
	public override void CloseUI()
	{
		if (StorageUI.ItemHeld != null)
		{
			TryDeselection();
			return;
		}
		if (UIManager.Instance.CraftingUI.FireReveal.gameObject.activeInHierarchy)
		{
			return;
		}
		StopSecondHoldInteraction();
		DeselectAssemblyGrid(withGridReload: false);
		FillingGrid = false;
		base.CloseUI();
	}

	/// <summary>
	/// Each grid button's item is re-added to the player inventory with its quantity, quality,
	/// durability and enchantment, and then the button is destroyed. `withGridReload` rebuilds the
	/// inventory buttons so the returned items can be picked again straight away.
	/// </summary>
	private void DeselectAssemblyGrid(bool withGridReload)
	{
		StorageManager.SyncItemsToList(null, buttonParent);
		ItemButton[] componentsInChildren = assemblyButtonParent.GetComponentsInChildren<ItemButton>();
		foreach (ItemButton itemButton in componentsInChildren)
		{
			ItemObject linkedItem = itemButton.LinkedItem;
			// Surplus goes to the mailbox, so grid items are not lost when the inventory is full.
			GameManager.Instance.PlayerInventory.AddItemToPlayerInventory(linkedItem.itemSO, linkedItem.stackQuantity, linkedItem.qualityIndex, linkedItem.durability, linkedItem.enchanted, sendSurplusToMailbox: true);
			UnityEngine.Object.Destroy(itemButton.gameObject);
		}
		if (withGridReload)
		{
			ReloadGridButtons();
		}
	}

	/// <summary>
	/// Puts the held button back. An item taken from the inventory returns to its own slot if that
	/// slot is empty or can stack with it. An item from the assembly grid, or one whose slot is
	/// blocked, goes to the first empty inventory slot. If no slot is free, the item stays held.
	/// </summary>
	private void TryDeselection()
	{
		Vector2 gridPos = StorageUI.ItemHeld.GridPos;
		// A button held from the assembly grid carries assembly coordinates, which cannot index
		// `InventoryGrid`, so null forces the search for an empty slot.
		StorageSlot storageSlot = ((StorageUI.ItemHeld.transform.parent == assemblyButtonParent) ? null : InventoryGrid[(int)gridPos.y, (int)gridPos.x]);
		if (storageSlot == null || (storageSlot.Slot.LinkedItem != null && !storageSlot.Slot.CanStack(StorageUI.ItemHeld.LinkedItem)))
		{
			storageSlot = StorageItemManipulation.FindEmptySlot(InventoryGrid);
			if (storageSlot == null)
			{
				return;
			}
		}
		StorageUI.ItemHeld.MoveButton(storageSlot, 0.1f);
		DropItem(storageSlot, true);
	}

	/// <summary>
	/// Clears every assembly slot's item link and colour and destroys the assembly buttons.
	/// Returning those items to the inventory is handled before this, by `CloseUI` through
	/// `DeselectAssemblyGrid`.
	/// </summary>
	public override void OnDisable()
	{
		base.OnDisable();
		StorageSlot[,] assemblyGrid = AssemblyGrid;
		int upperBound = assemblyGrid.GetUpperBound(0);
		int upperBound2 = assemblyGrid.GetUpperBound(1);
		for (int i = assemblyGrid.GetLowerBound(0); i <= upperBound; i++)
		{
			for (int j = assemblyGrid.GetLowerBound(1); j <= upperBound2; j++)
			{
				StorageSlot storageSlot = assemblyGrid[i, j];
				storageSlot.Slot.LinkedItem = null;
				storageSlot.ResetSlotColor();
			}
		}
		foreach (Transform item in assemblyButtonParent)
		{
			UnityEngine.Object.Destroy(item.gameObject);
		}
		linkedCodexInstruction.SetActive(false);
	}

	/// <summary>
	/// Lets the held button cross between the grids. Pressing up on inventory row 0 jumps to the
	/// bottom assembly row, and pressing down on the bottom assembly row jumps to inventory row 0,
	/// with the column clamped in both cases. For example, up from inventory (5, 0) lands on
	/// assembly (2, 2).
	/// </summary>
	public void MoveItemHeld(Vector2 input)
	{
		StorageSlot[,] targetGrid = (EventSystem.current.currentSelectedGameObject.transform.parent == AssemblyButtonParent) ? AssemblyGrid : InventoryGrid;
		int rowCount = targetGrid.GetLength(0);
		bool inInventory = targetGrid == InventoryGrid;
		Vector2 startPos = StorageUI.ItemHeld.GridPos;
		Vector2 targetPos = startPos;
		if (input.y > 0f && targetPos.y <= 0f && inInventory)
		{
			targetGrid = AssemblyGrid;
			Vector2Int gridSize = new Vector2Int(targetGrid.GetLength(1), targetGrid.GetLength(0));
			targetPos = new Vector2(Mathf.Clamp(StorageUI.ItemHeld.GridPos.x, 0f, gridSize.x - 1), gridSize.y - 1);
		}
		else if (input.y < 0f && targetPos.y >= rowCount - 1 && !inInventory)
		{
			targetGrid = InventoryGrid;
			targetPos = new Vector2(Mathf.Clamp(StorageUI.ItemHeld.GridPos.x, 0f, targetGrid.GetLength(0) - 1), 0f);
		}
		// The positions differ only when a jump between the grids was chosen, because the jump
		// always changes y. Otherwise the normal movement inside the grid applies.
		if (startPos == targetPos)
		{
			UIManager.Instance.StorageUI.MoveItemHeld(input, targetGrid);
		}
		else
		{
			StorageUI.ItemHeld.MoveButton(targetGrid[(int)targetPos.y, (int)targetPos.x], 0.1f);
		}
	}

	/// <summary>
	/// Handles a full select. With nothing held, a schematic is used and any other item is picked
	/// up as a whole stack. While an item is held, the held button itself gives the target
	/// position, since moving it places it over the slot. An empty target slot receives a drop. A
	/// stackable target takes a drop in the assembly grid, or gives its units to the held stack in
	/// the inventory. Anything else is swapped.
	/// </summary>
	public override void SelectItem(GameObject highlighted, bool fullstack = false, bool goToGoButton = false)
	{
		UIManager.Instance.StorageUI.SetUISetup(isSetup: false);
		ItemButton itemButton = ((StorageUI.ItemHeld != null) ? StorageUI.ItemHeld : highlighted.GetComponent<ItemButton>());
		if (itemButton == null || FillingGrid || IsPuttingItemTogether)
		{
			return;
		}
		Vector2 gridPos = itemButton.GridPos;
		bool inAssemblyGrid = itemButton.transform.parent == assemblyButtonParent;
		StorageSlot storageSlot = (inAssemblyGrid ? AssemblyGrid : InventoryGrid)[(int)gridPos.y, (int)gridPos.x];
		if (StorageUI.ItemHeld == null)
		{
			if (itemButton.LinkedItem.itemSO.itemType == Item.ItemType.SCHEMATIC)
			{
				itemButton.LinkedItem.UseItem(itemButton);
			}
			else
			{
				PickItem(itemButton, storageSlot, max: true);
			}
		}
		else if (storageSlot.Slot.LinkedItem == null || storageSlot.Slot.LinkedItem.itemSO == null)
		{
			DropItem(storageSlot, fullstack);
		}
		else if (storageSlot.Slot.LinkedItem != null && storageSlot.Slot.LinkedItem.itemSO != null)
		{
			if (storageSlot.Slot.CanStack(StorageUI.ItemHeld.LinkedItem))
			{
				if (inAssemblyGrid)
				{
					DropItem(storageSlot, fullstack);
				}
				else
				{
					PickItem(itemButton, storageSlot, max: true);
				}
			}
			else
			{
				SwapItem(storageSlot);
			}
		}
		if (StorageUI.ItemHeld != null)
		{
			// In Unity UI a later sibling draws on top, so the held button stays above the other
			// buttons in its parent.
			StorageUI.ItemHeld.transform.SetAsLastSibling();
		}
		UIManager.Instance.StorageUI.SetUISetup(isSetup: true);
	}

	/// <summary>
	/// Single-unit version of `SelectItem`. With nothing held, one unit is picked up. Over a
	/// stackable slot, one unit is taken from an assembly slot or dropped into an inventory slot. A
	/// slot that cannot stack is swapped. Over an empty slot nothing happens.
	/// </summary>
	protected override void DeselectItem(bool fullStack = false)
	{
		UIManager.Instance.StorageUI.SetUISetup(isSetup: false);
		ItemButton itemButton = ((StorageUI.ItemHeld != null) ? StorageUI.ItemHeld : EventSystem.current.currentSelectedGameObject.transform.GetComponent<ItemButton>());
		if (itemButton == null || FillingGrid || IsPuttingItemTogether)
		{
			return;
		}
		Vector2 gridPos = itemButton.GridPos;
		bool inAssemblyGrid = itemButton.transform.parent == assemblyButtonParent;
		StorageSlot storageSlot = (inAssemblyGrid ? AssemblyGrid : InventoryGrid)[(int)gridPos.y, (int)gridPos.x];
		if (StorageUI.ItemHeld == null)
		{
			PickItem(itemButton, storageSlot, max: false);
		}
		else if (storageSlot.Slot.LinkedItem != null && storageSlot.Slot.LinkedItem.itemSO != null)
		{
			if (storageSlot.Slot.CanStack(StorageUI.ItemHeld.LinkedItem))
			{
				if (inAssemblyGrid)
				{
					PickItem(itemButton, storageSlot, max: false);
				}
				else
				{
					DropItem(storageSlot, max: false);
				}
			}
			else
			{
				SwapItem(storageSlot);
			}
		}
		if (StorageUI.ItemHeld != null)
		{
			StorageUI.ItemHeld.transform.SetAsLastSibling();
		}
		UIManager.Instance.StorageUI.SetUISetup(isSetup: true);
	}

	/// <summary>
	/// An empty override, so the base behaviour does not run at this station.
	/// </summary>
	protected override void DeselectAllItems()
	{
	}

	/// <summary>
	/// Both callers that reach the merge branch check `CanStack` first, so only `itemSO` is
	/// compared here. With nothing held, a whole stack or a last single unit is picked up directly.
	/// Otherwise a one-unit button is spawned over the original, and the original keeps the rest: a
	/// stack of 5 picked with `max` false leaves 4 in place and 1 held.
	/// </summary>
	private void PickItem(ItemButton highlighted, StorageSlot slot, bool max)
	{
		if (slot.Slot.LinkedItem == null)
		{
			return;
		}
		if (StorageUI.ItemHeld != null && slot.Slot.LinkedItem.itemSO == StorageUI.ItemHeld.LinkedItem.itemSO)
		{
			int amount = (max ? slot.Slot.LinkedItem.stackQuantity : 1);
			StorageUI.ItemHeld.LinkedItem.stackQuantity += amount;
			slot.Slot.LinkedItem.stackQuantity -= amount;
			if (slot.Slot.LinkedItem.stackQuantity <= 0)
			{
				// The held button sits over this slot, so the other button at the same `GridPos`
				// is the slot's own button, which is now empty.
				UnityEngine.Object.Destroy((from x in StorageUI.ItemHeld.transform.parent.GetComponentsInChildren<ItemButton>()
					where x.GridPos == StorageUI.ItemHeld.GridPos && x != StorageUI.ItemHeld
					select x).First().gameObject);
			}
			FMODUnity.RuntimeManager.PlayOneShot("event:/UI/Inventory/Bag and Chest/Pick Up Item");
		}
		else if (StorageUI.ItemHeld == null && highlighted != null)
		{
			if (max || highlighted.LinkedItem.stackQuantity == 1)
			{
				StorageUI.PickObjectFromSlot(highlighted, resetSlot: true, default(Vector2));
				return;
			}
			GameObject newButton = UnityEngine.Object.Instantiate(UIManager.Instance.StorageUI.PlayerInventory.itemButtonPrefab, highlighted.transform.parent);
			newButton.transform.localScale = Vector3.one;
			(newButton.transform as RectTransform).sizeDelta = (highlighted.transform as RectTransform).sizeDelta;
			(newButton.transform as RectTransform).anchoredPosition = (highlighted.transform as RectTransform).anchoredPosition;
			ItemButton component = newButton.GetComponent<ItemButton>();
			component.SetButton(highlighted.LinkedSlot, newItem: true, 1);
			newButton.name = component.LinkedItem.itemSO.objectName;
			highlighted.LinkedItem.stackQuantity--;
			// Selection follows the new one-unit button so that later input moves it and not the
			// remaining stack.
			EventSystem.current.SetSelectedGameObject(newButton);
			if (highlighted.LinkedItem.stackQuantity <= 0)
			{
				UnityEngine.Object.Destroy(highlighted.gameObject);
			}
			StorageUI.PickObjectFromSlot(component, resetSlot: false, default(Vector2));
		}
		slot.UpdateSlotColor();
	}

	/// <summary>
	/// Finds the slot's current button by its matching `GridPos` before the held button is dropped
	/// in, and then picks that button up, so the two items trade places.
	/// </summary>
	private void SwapItem(StorageSlot slot)
	{
		ItemButton component = (from x in StorageUI.ItemHeld.transform.parent.GetComponentsInChildren<ItemButton>()
			where x.GridPos == StorageUI.ItemHeld.GridPos && x != StorageUI.ItemHeld
			select x).First();
		StorageUI.DropObjectInSlot(StorageUI.ItemHeld, slot);
		StorageUI.PickObjectFromSlot(component, resetSlot: false, default(Vector2));
	}

	/// <summary>
	/// Snaps the held button onto the slot, then places either the whole held stack or one unit. An
	/// empty slot with `max` gets the button itself. An empty slot without `max` gets a new
	/// one-unit `ItemObject` copying quality, durability and enchantment. A stackable slot takes
	/// all units or one.
	/// </summary>
	private void DropItem(StorageSlot slot, bool max)
	{
		if (StorageUI.ItemHeld == null)
		{
			return;
		}
		Sequence buttonMovementAnimation = StorageUI.ItemHeld.ButtonMovementAnimation;
		if (buttonMovementAnimation != null)
		{
			// Kills any running `MoveButton` tween so that it cannot pull the button away after
			// the snap.
			TweenExtensions.Kill(buttonMovementAnimation);
		}
		(StorageUI.ItemHeld.transform as RectTransform).anchoredPosition = (slot.transform as RectTransform).anchoredPosition;
		RectTransform rectTransform = slot.transform as RectTransform;
		// The slot width is rounded down to a multiple of 8. A width of 100, for example, gives
		// 100 - 4 = 96.
		int size = Mathf.RoundToInt(rectTransform.sizeDelta.x - rectTransform.sizeDelta.x % 8f);
		(StorageUI.ItemHeld.transform as RectTransform).sizeDelta = new Vector2(size, size);
		if (slot.Slot.LinkedItem == null || slot.Slot.LinkedItem.itemSO == null)
		{
			if (max)
			{
				StorageUI.DropObjectInSlot(StorageUI.ItemHeld, slot);
				RuntimeManager.PlayOneShot((EventSystem.current.currentSelectedGameObject.transform.parent == assemblyButtonParent) ? OnDropInAssemblySFX : OnDropInInventorySFX);
				// The button itself now lives in the slot, so the empty-stack check and the second
				// sound below are skipped.
				return;
			}
			GameObject newButton = UnityEngine.Object.Instantiate(UIManager.Instance.StorageUI.PlayerInventory.itemButtonPrefab, StorageUI.ItemHeld.transform.parent);
			newButton.transform.localScale = Vector3.one;
			(newButton.transform as RectTransform).sizeDelta = (StorageUI.ItemHeld.transform as RectTransform).sizeDelta;
			(newButton.transform as RectTransform).anchoredPosition = (StorageUI.ItemHeld.transform as RectTransform).anchoredPosition;
			ItemButton component = newButton.GetComponent<ItemButton>();
			ItemObject linkedItem = new ItemObject(StorageUI.ItemHeld.LinkedItem.itemSO, 1, StorageUI.ItemHeld.LinkedItem.qualityIndex, StorageUI.ItemHeld.LinkedItem.durability, StorageUI.ItemHeld.LinkedItem.enchanted);
			slot.Slot.LinkedItem = linkedItem;
			component.SetButton(slot.Slot, newItem: false, 0);
			newButton.name = component.LinkedItem.itemSO.objectName;
			StorageUI.ItemHeld.LinkedItem.stackQuantity--;
		}
		else if (slot.Slot.CanStack(StorageUI.ItemHeld.LinkedItem))
		{
			int amount = (max ? StorageUI.ItemHeld.LinkedItem.stackQuantity : 1);
			slot.Slot.LinkedItem.stackQuantity += amount;
			StorageUI.ItemHeld.LinkedItem.stackQuantity -= amount;
		}
		// Once the held stack is used up, its button is destroyed and selection moves to the
		// button now sitting at that position.
		if (StorageUI.ItemHeld.LinkedItem.stackQuantity <= 0)
		{
			ItemButton itemButton = (from x in StorageUI.ItemHeld.transform.parent.GetComponentsInChildren<ItemButton>()
				where x.GridPos == StorageUI.ItemHeld.GridPos && x != StorageUI.ItemHeld
				select x).First();
			EventSystem.current.SetSelectedGameObject(itemButton.gameObject);
			UnityEngine.Object.Destroy(StorageUI.ItemHeld.gameObject);
			UIManager.Instance.State = UIManager.UIState.UI;
		}
		slot.UpdateSlotColor();
		RuntimeManager.PlayOneShot((EventSystem.current.currentSelectedGameObject.transform.parent == assemblyButtonParent) ? OnDropInAssemblySFX : OnDropInInventorySFX);
	}

	public void UpdateItemNameText(Item item)
	{
		// A null item clears the label.
		itemNameText.text = ((item == null) ? "" : item.objectName);
	}

	/// <summary>
	/// Works as a press and release pair. Presses are ignored during a grid fill, and everything is
	/// ignored while the fire reveal shows or nothing is selected. A press on the start button
	/// crafts at once. Any other press starts the first-hold coroutine, and a release before that
	/// hold completes counts as a tap.
	/// </summary>
	public override void MainInteraction(bool start)
	{
		if (UIManager.Instance.CraftingUI.FireReveal.gameObject.activeInHierarchy || EventSystem.current.currentSelectedGameObject == null || (start && FillingGrid))
		{
			return;
		}
		if (EventSystem.current.currentSelectedGameObject == StartCraftingButton && start)
		{
			PressedCraftingButton();
			return;
		}
		if (start)
		{
			hasPerformedFirstHold = false;
			selectableOnStart = EventSystem.current.currentSelectedGameObject;
			if (firstHoldInteraction != null)
			{
				StopCoroutine(firstHoldInteraction);
			}
			firstHoldInteraction = StartCoroutine(FirstHoldInteraction());
		}
		else if (!hasPerformedFirstHold)
		{
			if (firstHoldInteraction != null)
			{
				StopCoroutine(firstHoldInteraction);
			}
			// The tap only counts if the same button is still selected.
			if (selectableOnStart != EventSystem.current.currentSelectedGameObject)
			{
				return;
			}
			// A full stack is used unless the selected button lives under the assembly parent, in
			// which case the move is a single unit.
			bool fullstack = selectableOnStart.transform.parent != assemblyButtonParent;
			SelectItem(EventSystem.current.currentSelectedGameObject, fullstack, goToGoButton: true);
		}
	}

	/// <summary>
	/// A press starts the assembly hold. A release after assembly has begun cancels the animation.
	/// A release before that cancels the hold and performs a single-unit `DeselectItem`.
	/// </summary>
	public override void SecondInteraction(bool start)
	{
		if ((start && FillingGrid) || EventSystem.current.currentSelectedGameObject == null)
		{
			return;
		}
		if (start)
		{
			hasPerformedSecondHold = false;
			if (secondHoldInteraction != null)
			{
				StopCoroutine(secondHoldInteraction);
			}
			secondHoldInteraction = StartCoroutine(SecondHoldInteraction());
		}
		else if (hasPerformedSecondHold)
		{
			StopSecondHoldInteraction();
		}
		else
		{
			StopSecondHoldInteraction();
			DeselectItem();
		}
	}

	/// <summary>
	/// Only an assembly that has really started needs undoing: the backdrop fades, the sound stops
	/// and the buttons return to their slots. Because `StartCrafting` runs at the end of the
	/// coroutine, releasing at any earlier point means nothing is crafted.
	/// </summary>
	private void StopSecondHoldInteraction()
	{
		if (secondHoldInteraction != null)
		{
			StopCoroutine(secondHoldInteraction);
		}
		secondHoldInteraction = null;
		if (hasPerformedSecondHold)
		{
			hasPerformedSecondHold = false;
			FadeAnimationBackground();
			PlayAssemblingSFX(start: false);
			ItemButton[] componentsInChildren = assemblyButtonParent.GetComponentsInChildren<ItemButton>();
			foreach (ItemButton itemButton in componentsInChildren)
			{
				itemButton.ResetButtonPosition();
			}
		}
	}

	protected override IEnumerator FirstHoldInteraction()
	{
		if (FillingGrid)
		{
			yield break;
		}
		yield return base.FirstHoldInteraction();
	}

	/// <summary>
	/// The recipe is checked only after the hold has lasted 0.25 seconds. A missing match, or a
	/// non-tutorial result during the tutorial, opens a modal and ends the hold. If
	/// `CheckCanStartCrafting` then fails, `hasPerformedSecondHold` stays true until the release
	/// calls `StopSecondHoldInteraction`.
	/// </summary>
	protected override IEnumerator SecondHoldInteraction()
	{
		if (!CanStartCrafting() || FillingGrid)
		{
			yield break;
		}
		yield return new WaitForSeconds(0.25f);
		itemsToCraft = GetCraftedItem(1);
		if (itemsToCraft == null || itemsToCraft.Count <= 0 || (inTutorial && itemsToCraft[0].itemSO != tutorialItem))
		{
			UnityEvent unityEvent = new UnityEvent();
			UIManager.Instance.ShowModalWindow(ModalWindow.Layout.Vertical, "", null, DialogueManager.GetLocalizedText("Wrong_Assembly_Combination_Text"), new UnityEvent[1] { unityEvent }, Array.Empty<string>(), true);
			yield break;
		}
		hasPerformedSecondHold = true;
		if (!CheckCanStartCrafting())
		{
			yield break;
		}
		PlayAssemblingSFX(start: true);
		yield return new WaitForSeconds(0.5f);
		ItemButton[] buttons = assemblyButtonParent.GetComponentsInChildren<ItemButton>();
		float radius = 150f;
		// The buttons are spaced evenly around a circle: 4 buttons, for example, sit π/2 radians
		// apart.
		float radiansOfSeparation = (float)Math.PI * 2f / buttons.Length;
		int entryCount = 0;
		for (int y = 0; y < 3; y++)
		{
			for (int x = 0; x < 3; x++)
			{
				StorageSlot slot = AssemblyGrid[y, x];
				if (slot.Slot.LinkedItem == null || slot.Slot.LinkedItem.itemSO == null)
				{
					continue;
				}
				ItemButton itemButton = buttons.First((ItemButton c) => c.GridPos == slot.Slot.gridPos);
				if (!(itemButton == null))
				{
					float animationTime = itemButton.ButtonAssemblyAnimation(entryCount, radius, radiansOfSeparation, animationParent.transform);
					entryCount++;
					// A single fill is started, on the first button. Its duration is one button's
					// animation time multiplied by the number of assembly children, for example
					// 0.3 s × 4 = 1.2 s, so the fill ends together with the last button's
					// animation.
					if (buttonFillSequence == null || !TweenExtensions.IsPlaying(buttonFillSequence))
					{
						float fillDuration = animationTime * assemblyButtonParent.childCount;
						float finishFillValue = 1f;
						buttonFillSequence = DOTween.Sequence().Insert(0f, DOTweenModuleUI.DOFillAmount(confirmFillImage, finishFillValue, fillDuration)).Insert(0f, DOTweenModuleUI.DOFade(animationParent, animationBackgroundFade, fillDuration));
					}
					// Buttons animate one after another, following the row-major grid order.
					yield return new WaitForSeconds(animationTime);
				}
			}
		}
		yield return new WaitForSeconds(0.5f);
		GameManager.Instance.InputHandler.DeactivateInput();
		float collapseTime = 0.15f;
		for (int y = 0; y < 3; y++)
		{
			for (int x = 0; x < 3; x++)
			{
				StorageSlot slot = AssemblyGrid[y, x];
				if (slot.Slot.LinkedItem == null || slot.Slot.LinkedItem.itemSO == null)
				{
					continue;
				}
				ItemButton itemButton2 = buttons.First((ItemButton button) => button.GridPos == slot.Slot.gridPos);
				if (!(itemButton2 == null))
				{
					// `entryCount` carries on from the first pass, and the collapse uses a radius
					// 25 units larger. Only the duration returned by the last button is kept.
					collapseTime = itemButton2.ButtonCollapseAnimation(entryCount, radius + 25f, radiansOfSeparation, 0.15f);
					entryCount++;
				}
			}
		}
		yield return new WaitForSeconds(collapseTime - 0.05f);
		PlayAssemblingSFX(start: false);
		UIManager.Instance.CraftingUI.FireReveal.ShowItem(itemsToCraft[0]);
		// The stack quantity is greater than 1 in bulk mode, so the achievement counts every item
		// made.
		GameManager.Instance.AchievementTracker.UpdateCraftedItemsCount(itemsToCraft[0].stackQuantity, itemsToCraft[0].itemSO.name);
		yield return new WaitForSeconds(0.075f);
		// This is cleared before crafting so that a later `StopSecondHoldInteraction` does not
		// fade the backdrop or reset the buttons a second time.
		hasPerformedSecondHold = false;
		StartCrafting();
	}

	private void PlayAssemblingSFX(bool start, bool fadeout = true)
	{
		if (start)
		{
			assemblingSfxInstance = RuntimeManager.CreateInstance(OnAssemblingSFX);
			assemblingSfxInstance.start();
		}
		else
		{
			assemblingSfxInstance.stop(fadeout ? STOP_MODE.ALLOWFADEOUT : STOP_MODE.IMMEDIATE);
			assemblingSfxInstance.release();
		}
	}

	/// <summary>
	/// Reverses the assembly visuals. The fill amount and the backdrop alpha both go to zero over
	/// `timeToFade` seconds, replacing any running fill.
	/// </summary>
	public void FadeAnimationBackground(float timeToFade = 0.25f)
	{
		Sequence currentSequence = buttonFillSequence;
		if (currentSequence != null)
		{
			TweenExtensions.Kill(currentSequence);
		}
		float finishFillValue = 0f;
		buttonFillSequence = DOTween.Sequence().Insert(0f, DOTweenModuleUI.DOFillAmount(confirmFillImage, finishFillValue, timeToFade)).Insert(0f, DOTweenModuleUI.DOFade(animationParent, 0f, timeToFade));
	}

	/// <summary>
	/// Crafting needs an empty hand, at least two buttons on the assembly grid, and a selected item
	/// button.
	/// </summary>
	protected override bool CanStartCrafting()
	{
		if (StorageUI.ItemHeld == null && assemblyButtonParent.childCount >= 2 && EventSystem.current.currentSelectedGameObject != null)
		{
			return EventSystem.current.currentSelectedGameObject.GetComponent<ItemButton>() != null;
		}
		return false;
	}

	/// <summary>
	/// Spends 1 energy, syncs the inventory buttons and consumes the ingredients. Buttons with
	/// units left over, which happens after a bulk craft, are put back in their slots.
	/// </summary>
	protected override void StartCrafting()
	{
		GameManager.Instance.PlayerStats.SpendEnergy(1f, true);
		StorageManager.SyncItemsToList(null, InventoryButtonParent);
		RemoveItems();
		ItemButton[] componentsInChildren = assemblyButtonParent.GetComponentsInChildren<ItemButton>();
		foreach (ItemButton itemButton in componentsInChildren)
		{
			itemButton.ResetButtonPosition();
		}
		itemsToCraft = null;
	}

	protected override void RemoveItems()
	{
		ItemButton[] componentsInChildren = assemblyButtonParent.GetComponentsInChildren<ItemButton>();
		foreach (ItemButton button in componentsInChildren)
		{
			// Each ingredient loses the crafted quantity: one per cell normally, or the smallest
			// stack in bulk mode. Stacks of 5, 3 and 8, for example, craft 3 and leave 2, 0 and 5.
			button.LinkedItem.stackQuantity -= itemsToCraft[0].stackQuantity;
			if (button.LinkedItem.stackQuantity <= 0)
			{
				button.LinkedSlot.LinkedItem = null;
				AssemblyGrid[(int)button.LinkedItem.gridPos.y, (int)button.LinkedItem.gridPos.x].UpdateSlotColor();
				UnityEngine.Object.Destroy(button.gameObject);
			}
		}
	}

	/// <summary>
	/// Returns a one-element list holding the matched item with its quantity set, or null when the
	/// grid matches no recipe.
	/// </summary>
	protected override List<ItemObject> GetCraftedItem(int result)
	{
		ItemObject itemObject = FindMatchFromInput();
		if (itemObject == null)
		{
			return null;
		}
		List<ItemObject> list = new List<ItemObject>();
		SetQuantity(ref itemObject);
		list.Add(itemObject);
		return list;
	}

	/// <summary>
	/// A coroutine that places one unit per recipe cell. If the grid already holds the same result
	/// and bulk is locked, it stops because there is nothing to add. A grid holding a different
	/// recipe, or no recipe, is first returned to the inventory. Input is switched off while the
	/// buttons move.
	/// </summary>
	public IEnumerator AutomaticallyFillGrid(Item result)
	{
		if (result.recipeToAssemble == null)
		{
			yield break;
		}
		if (FillingGrid)
		{
			yield break;
		}
		FillingGrid = true;
		if (AssemblyButtonParent.childCount > 0)
		{
			ItemObject itemObject = FindMatchFromInput();
			if (itemObject != null && itemObject.itemSO == result && currentForgeLevel < levelToBulk)
			{
				FillingGrid = false;
				yield break;
			}
			if (itemObject == null || itemObject.itemSO != result)
			{
				DeselectAssemblyGrid(withGridReload: true);
			}
		}
		yield return new WaitForSeconds(0.1f);
		GameManager.Instance.InputHandler.DeactivateInput();
		// The list is gathered once. The parent check therefore skips buttons that have since
		// moved into the assembly grid, and the quantity check skips stacks that have been
		// emptied.
		List<ItemButton> buttons = InventoryButtonParent.GetComponentsInChildren<ItemButton>(includeInactive: true).ToList();
		for (int i = 0; i < result.recipeToAssemble.Length; i++)
		{
			if (result.recipeToAssemble[i] == null)
			{
				continue;
			}
			// Cell i maps row-major: i = 7, for example, gives row 2, column 1.
			int column = i % 3;
			int row = Mathf.FloorToInt(i / 3f);
			foreach (ItemButton item in buttons)
			{
				if (item.LinkedItem.stackQuantity > 0 && item.transform.parent == InventoryButtonParent && item.LinkedItem.itemSO == result.recipeToAssemble[i])
				{
					StorageSlot storageSlot = InventoryGrid[(int)item.LinkedSlot.gridPos.y, (int)item.LinkedSlot.gridPos.x];
					StorageSlot finalSlot = AssemblyGrid[row, column];
					// One unit is picked, glides to the cell over 0.2 seconds, and is then dropped
					// as the whole held stack, which is that single unit.
					PickItem(item, storageSlot, max: false);
					StorageUI.ItemHeld.MoveButton(finalSlot, 0.2f);
					yield return new WaitForSeconds(0.2f);
					DropItem(finalSlot, max: true);
					yield return new WaitForSeconds(0.05f);
					// Only the first matching inventory button supplies each cell. A cell with no
					// matching item in the inventory stays empty.
					break;
				}
			}
		}
		yield return new WaitForSeconds(0.125f);
		GameManager.Instance.InputHandler.ActivateInput();
		FillingGrid = false;
	}

	/// <summary>
	/// Returns a new item for the first database entry whose nine-cell recipe matches the grid cell
	/// by cell. An empty recipe cell needs an empty grid cell. A filled recipe cell needs an item
	/// of the same name, with `_Enchanted` ignored when the recipe does not ask for it. A recipe
	/// shorter than 9 entries never matches.
	/// </summary>
	private ItemObject FindMatchFromInput()
	{
		List<Item> items = BlacksmithManager.ItemsDatabase.Items;
		foreach (Item item in items)
		{
			bool matches = true;
			int qualitySum = 0;
			bool enchanted = false;
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					if (item.recipeToAssemble.Length < 9)
					{
						matches = false;
						break;
					}
					Item recipeItem = item.recipeToAssemble[j + i * 3];
					ItemObject linkedItem = AssemblyGrid[i, j].Slot.LinkedItem;
					if (recipeItem == null)
					{
						matches = linkedItem == null || linkedItem.itemSO == null;
					}
					else if (linkedItem == null || linkedItem.itemSO == null)
					{
						matches = false;
					}
					else
					{
						qualitySum += linkedItem.qualityIndex;
						string itemName = linkedItem.itemSO.name;
						// An enchanted variant still satisfies a plain ingredient, but it marks
						// the result as enchanted.
						if (itemName.Contains("_Enchanted"))
						{
							enchanted = true;
							if (!recipeItem.name.Contains("_Enchanted"))
							{
								itemName = itemName.Replace("_Enchanted", "");
							}
						}
						matches = itemName == recipeItem.name;
						if (!enchanted)
						{
							enchanted = linkedItem.enchanted;
						}
					}
					if (!matches)
					{
						break;
					}
				}
				if (!matches)
				{
					enchanted = false;
					break;
				}
			}
			if (matches)
			{
				// The quality is the sign of the summed quality indexes. Indexes 1, -1 and 1, for
				// example, sum to 1 and give quality 1, while all zeros give 0.
				int quality = ((qualitySum == 0) ? 0 : ((int)Mathf.Sign(qualitySum)));
				return new ItemObject(item, 1, quality, -1f, enchanted);
			}
		}
		return null;
	}

	/// <summary>
	/// Below the bulk forge level the quantity stays 1. From that level on, it becomes the smallest
	/// occupied stack on the grid, capped at 99: stacks of 12 and 40 give 12, and stacks all of 150
	/// give 99.
	/// </summary>
	private void SetQuantity(ref ItemObject match)
	{
		if (currentForgeLevel < levelToBulk)
		{
			return;
		}
		match.stackQuantity = 99;
		StorageSlot[,] assemblyGrid = AssemblyGrid;
		int upperBound = assemblyGrid.GetUpperBound(0);
		int upperBound2 = assemblyGrid.GetUpperBound(1);
		for (int i = assemblyGrid.GetLowerBound(0); i <= upperBound; i++)
		{
			for (int j = assemblyGrid.GetLowerBound(1); j <= upperBound2; j++)
			{
				StorageSlot storageSlot = assemblyGrid[i, j];
				if (storageSlot.Slot.LinkedItem != null && !(storageSlot.Slot.LinkedItem.itemSO == null) && storageSlot.Slot.LinkedItem.stackQuantity < match.stackQuantity)
				{
					match.stackQuantity = storageSlot.Slot.LinkedItem.stackQuantity;
				}
			}
		}
	}

	public override void ReloadGridButtons(bool completeReset = false)
	{
		base.ReloadGridButtons(completeReset);
		if (completeReset)
		{
			// The selection is picked 0.1 seconds later through `Invoke`, which finds the method
			// by its name string, so renaming `SetButtonSelection` silently breaks this call.
			Invoke("SetButtonSelection", 0.1f);
		}
	}

	/// <summary>
	/// Selection falls back in order: the first assembly button, then the first inventory button
	/// whose group is interactable, and then the help button.
	/// </summary>
	private void SetButtonSelection()
	{
		GameObject toSelect = UIManager.Instance.HelpButton.gameObject;
		if (assemblyButtonParent.childCount > 0)
		{
			toSelect = assemblyButtonParent.GetChild(0).gameObject;
		}
		else if (buttonParent.childCount > 0)
		{
			ItemButton[] componentsInChildren = buttonParent.GetComponentsInChildren<ItemButton>();
			foreach (ItemButton itemButton in componentsInChildren)
			{
				if (itemButton.buttonGroup.interactable)
				{
					toSelect = itemButton.gameObject;
					break;
				}
			}
		}
		EventSystem.current.SetSelectedGameObject(toSelect);
	}

	protected override bool SeenTutorial => TutorialTracker.HasUsedAssembly;

	protected override void SetTutorial()
	{
		TutorialTracker.HasUsedAssembly = true;
	}
}
