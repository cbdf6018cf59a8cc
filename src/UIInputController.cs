/*
 * Turns Input System action messages into UI navigation, interaction, cancel and pause behavior,
 * routed by UIManager's state and current window. Movement is reduced to -1/0/1 per axis and is
 * forwarded only when that value changes. It goes to the active crafting station first, then the
 * quantity selector, held item, item selector or lock window. Pause and cancel follow a fixed
 * priority: close selectors or windows, cancel the used object, release a dragged object, then
 * open a menu. The static handlers hold the cancel, journal and codex logic for both input
 * schemes.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class UIInputController : MonoBehaviour
{
    /// <summary>
    /// The last quantized direction. Repeated identical input is dropped, so holding a direction
    /// moves only one step.
    /// </summary>
    Vector2 lastInput;

    void OnMovement(InputValue value)
    {
        if (UIManager.Instance.State == UIManager.UIState.NONE ||
            UIManager.Instance.CurrentWindow == null && UIManager.Instance.CurrentItemSelector == null ||
            !UIManager.Instance.Active)
            return;

        Vector2 inputVector = value.Get<Vector2>();
        // Each axis becomes -1, 0 or 1 with a 0.1 deadzone. For example, (0.7, -0.05) becomes (1,
        // 0).
        inputVector.x = Mathf.Abs(inputVector.x) > 0.1f ? Mathf.Sign(inputVector.x) : 0;
        inputVector.y = Mathf.Abs(inputVector.y) > 0.1f ? Mathf.Sign(inputVector.y) : 0;

        // Returning to (0, 0) counts as a change, so releasing the stick reaches the anvil and
        // quantity selector as a stop.
        if (lastInput == inputVector) return;

        lastInput = inputVector;

        bool hasInput = inputVector.x != 0 || inputVector.y != 0;

        if (UIManager.Instance.CraftingUI.ActiveStationUI != null)
        {
            var type = UIManager.Instance.CraftingUI.ActiveStationUI.GetType();
            if (type == typeof(AnvilStationUI))
            {
                // Up and Down are not supported
                if (Mathf.Abs(inputVector.y) > 0.5f) return;
                // Mathf.Sign(0) is 1, so the second argument marks whether a direction is actually
                // held.
                UIManager.Instance.CraftingUI.ActiveStationUI.OnChangeTab(Mathf.Sign(inputVector.x),
                    !(inputVector.x == 0));
            }
            else if (hasInput && type == typeof(AssemblyStationUI) &&
                     UIManager.Instance.State == UIManager.UIState.HOLDINGITEM)
            {
                (UIManager.Instance.CraftingUI.ActiveStationUI as AssemblyStationUI).MoveItemHeld(inputVector);
            }

            // While a crafting station is active, movement never reaches the handlers below.
            return;
        }

        if (UIManager.Instance.State == UIManager.UIState.SELECTINGQUANTITY)
        {
            // Sends -1 or +1 while held and 0 on release.
            UIManager.Instance.CurrentQuantitySelector.ChangeQuantity(Mathf.Abs(inputVector.x) < 0.5f
                ? 0
                : (int)Mathf.Sign(inputVector.x));
            return;
        }

        // The remaining handlers act only on a press, never on release.
        if (!hasInput) return;

        if (UIManager.Instance.State == UIManager.UIState.HOLDINGITEM)
        {
            UIManager.Instance.StorageUI.MoveItemHeld(inputVector);
        }
        else if (UIManager.Instance.State == UIManager.UIState.SELECTINGITEM)
        {
            UIManager.Instance.CurrentItemSelector.SelectItem(Mathf.Sign(inputVector.x));
        }
        else
        {
            if (UIManager.Instance.CurrentWindow.GetType() == typeof(LockWindow))
            {
                UIManager.Instance.LockUI.Navigate(inputVector);
            }
        }
    }

    void OnCancel(InputValue value)
    {
        HandleCancelButtonLogic(value.isPressed);
    }

    void OnToggleJournal()
    {
        HandleJournalToggleLogic();
    }

    void OnToggleCodex()
    {
        HandleCodexToggleLogic();
    }

    void OnMainInteract(InputValue value)
    {
        // Interaction is ignored while Alt or Ctrl is held.
        if (Keyboard.current.altKey.isPressed || Keyboard.current.ctrlKey.isPressed)
            return;

        if (UIManager.Instance.State == UIManager.UIState.NONE || !UIManager.Instance.Active)
            return;

        // An open item selector takes the confirm before the current window does.
        if (UIManager.Instance.State == UIManager.UIState.SELECTINGITEM)
        {
            UIManager.Instance.CurrentItemSelector.ConfirmSelection();
            return;
        }

        if (UIManager.Instance.CurrentWindow != null)
            UIManager.Instance.CurrentWindow.MainInteraction(value.isPressed);
    }

    void OnSecondInteract(InputValue value)
    {
        if (UIManager.Instance.State == UIManager.UIState.NONE ||
            UIManager.Instance.CurrentWindow == null || !UIManager.Instance.Active)
            return;

        UIManager.Instance.CurrentWindow.SecondInteraction(value.isPressed);
    }

    void OnThirdInteract(InputValue value)
    {
        if (UIManager.Instance.State == UIManager.UIState.NONE || UIManager.Instance.CurrentWindow == null ||
            !UIManager.Instance.Active) return;

        UIManager.Instance.CurrentWindow.ThirdInteraction(value.isPressed);
    }

    void OnPause(InputValue value)
    {
        // Pause is ignored while the console is visible, the window is animating, the UI is
        // inactive or the screen is more than one eighth faded to black.
        if (WTIHLuaConsole.IsVisible || UIManager.Instance.CurrentWindow != null && UIManager.Instance.CurrentWindow.InAnimation() ||
            !UIManager.Instance.Active || CameraManager.Instance.BlackImage.color.a > 0.125f)
            return;

        // only kinda null safe, do not touch!
        CharacterController2D.State characterState = PlayerController.Instance != null ? PlayerController.Instance.CharacterState : PlayerPawn.Instance.State;
        // Each branch below handles one case and returns, in priority order. The pause menu opens
        // only when nothing else consumed the press.
        if (UIManager.Instance.State == UIManager.UIState.SELECTINGITEM)
        {
            UIManager.Instance.CurrentItemSelector.Close();
            return;
        }

        if (UIManager.Instance.CurrentWindow != null && UIManager.Instance.CurrentWindow.CanBeCanceled())
        {
            UIManager.Instance.CurrentWindow.CloseUI();
            return;
        }

        if (characterState == CharacterController2D.State.USING)
        {
            // While the player is in the USING state, pause cancels the usable on the last
            // interacted target.
            IUsable usable = PlayerController.Instance.lastTargetInteracted.GetComponent<IUsable>();
            if (usable == null)
            {
                Debug.Log("Massive prob happening, we're not detecting even though we're using something");
                return;
            }

            usable.OnCancel();
            return;
        }

        if (PlayerController.Instance != null && PlayerController.Instance.Dragging != null)
        {
            PlayerController.Instance.Dragging.OnRelease();
            return;
        }

        if (characterState != CharacterController2D.State.CONVERSATION &&
            UIManager.Instance.CurrentWindow == null)
        {
            UIManager.Instance.PauseMenu.OpenUI();
        }
    }

    #region static utility methods for both normal and accessibility schemes
    public static void HandleCancelButtonLogic(bool isPressed)
    {
        // Acts on release only, because a pressed value returns early. Without either player
        // object there is no state to read.
        if (isPressed || UIManager.Instance.CurrentWindow != null && UIManager.Instance.CurrentWindow.InAnimation() ||
        !UIManager.Instance.Active || (PlayerPawn.Instance == null && PlayerController.Instance == null)) return;

        CharacterController2D.State characterState = PlayerPawn.Instance != null ? PlayerPawn.Instance.State : PlayerController.Instance.CharacterState;

        if (PlayerController.Instance != null && PlayerController.Instance.Dragging != null)
        {
            PlayerController.Instance.Dragging.OnRelease();
            return;
        }

        // With no UI open and the character in the normal state, cancel opens the storage window
        // instead of closing anything.
        if (UIManager.Instance.State == UIManager.UIState.NONE &&
            characterState == CharacterController2D.State.NORMAL)
        {
            UIManager.Instance.StorageUI.OpenUI();
            return;
        }

        if (UIManager.Instance.CurrentWindow != null && UIManager.Instance.CurrentWindow.CanBeCanceled())
        {
            UIManager.Instance.CurrentWindow.CloseUI();
            return;
        }

        if (characterState == CharacterController2D.State.USING)
        {
            IUsable usable = PlayerController.Instance.lastTargetInteracted.GetComponent<IUsable>();
            if (usable == null)
            {
                Debug.Log("Massive problem happening, we're not detecting even though we're using something");
                return;
            }

            usable.OnCancel();
        }
    }
    public static void HandleJournalToggleLogic()
    {
        if (UIManager.Instance.ModalWindow.gameObject.activeInHierarchy ||
            (PlayerController.Instance != null && PlayerController.Instance.Dragging != null) ||
            !UIManager.Instance.Active || OnPlayableDirectorEvents.InTimelineCutscene)
            return;

        var characterState = PlayerController.Instance == null ? PlayerPawn.Instance.State : PlayerController.Instance.CharacterState;

        //Don't open journal during dialogues
        if (characterState == CharacterController2D.State.CONVERSATION)
            return;

        // During a delivery, the journal key donates the selected items instead of opening the
        // journal.
        if (CustomerDelivery.DeliveringItemTo != null)
        {
            CustomerDelivery.DonateSelectedItems();
            return;
        }

        // Any open window blocks the journal. The key closes the window when it can be canceled,
        // which makes it work as a toggle.
        if (UIManager.Instance.CurrentWindow != null)
        {
            if (UIManager.Instance.CurrentWindow.CanBeCanceled())
                UIManager.Instance.CurrentWindow.CloseUI();
            return;
        }

        // The journal stays closed while the controller is dead, blocked or dragging.
        var isPlayerLocked = PlayerController.Instance != null && PlayerController.Instance.CharacterState is CharacterController2D.State.DEAD or CharacterController2D.State.BLOCKED
            || PlayerController.Instance != null && PlayerController.Instance.Dragging != null;

        if (!isPlayerLocked)
            UIManager.Instance.QuestJournal.OpenUI();
    }

    public static void HandleCodexToggleLogic()
    {
        if (UIManager.Instance.ModalWindow.gameObject.activeInHierarchy ||
            (PlayerController.Instance != null && PlayerController.Instance.Dragging != null) ||
            !UIManager.Instance.Active || OnPlayableDirectorEvents.InTimelineCutscene)
            return;

        var characterState = PlayerController.Instance == null ? PlayerPawn.Instance.State : PlayerController.Instance.CharacterState;

        //Don't open codex during dialogues
        if (characterState == CharacterController2D.State.CONVERSATION)
            return;

        // Crafting station windows do not block the codex, so it can open on top of them.
        if (UIManager.Instance.CurrentWindow != null &&
            UIManager.Instance.CurrentWindow.GetType().IsSubclassOf(typeof(CraftingStationUI)) == false)
        {
            if (UIManager.Instance.CurrentWindow.CanBeCanceled())
                UIManager.Instance.CurrentWindow.CloseUI();
            return;
        }

        var isPlayerLocked = PlayerController.Instance != null && PlayerController.Instance.CharacterState is CharacterController2D.State.DEAD or CharacterController2D.State.BLOCKED
                                || PlayerController.Instance != null && PlayerController.Instance.Dragging != null;

        // The codex may open even when the player is locked, as long as the assembly station is
        // open with no item held.
        var assemblyOpenWithNothingHeld = UIManager.Instance.CurrentWindow != null && UIManager.Instance.CurrentWindow.GetType() == typeof(AssemblyStationUI)
                            && StorageUI.ItemHeld == null;


        if (!isPlayerLocked || assemblyOpenWithNothingHeld)
            UIManager.Instance.ItemsCodexManager.OpenUI();
    }
    #endregion
}
