/*
 * Marks objects the player can interact with and manages their prompt button, outline and quest
 * indicator. Trigger enter and exit add and remove each Interactable in the player's
 * targetInteracts list and set or clear PlayerController.TargetInteract. ManualColliderCheck does
 * the same for overlaps that already exist. PlayerController's held and released interact events
 * toggle the outline. SetBorder and SetInteractionButton decide what is shown, deferring to a
 * linked IRepairable's window or a linked IUsable's state found on parents. IRepairable is the
 * contract for repairable objects, with a static helper that shows or hides the shared repair
 * window.
 */
using System.Linq;
using PixelCrushers.QuestMachine;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public interface IRepairable
{
    public enum RepairStatus
    {
        BROKEN,
        WORKING
    }

    public void OnRepair();

    public RepairStatus GetStatus();

    public void SimpleShowWindow(bool activate);

    public bool AllowDoubleInteraction();
    public bool PrioritizeInteraction();

    /// <summary>
    /// Shows the shared repair window above the given transform, or hides it. Hiding needs a
    /// non-null anchor and is skipped otherwise.
    /// </summary>
    public static void ShowWindow(Transform above, ref System.Collections.Generic.List<ItemQuantityCombo> items, IRepairable.RepairStatus status, bool show)
    {
        if (show)
        {
            UIManager.Instance.RepairableItemWindow.ShowWindow(items, status, above);
        }
        else
        {
            if (above != null)
            {
                UIManager.Instance.RepairableItemWindow.HideWindow(above);
            }
        }
    }
}

public class Interactable : MonoBehaviour
{
    public GameObject InteractionButton;
    public QuestIndicatorUI OtherIndicators;
    public bool specialIcon = false;
    private ButtonPrompt buttonPrompt;
    public ButtonPrompt ButtonPrompt => buttonPrompt;
    [SerializeField] protected bool bypassTargetSpriteForInteraction = false;
    [SerializeField] protected SpriteRenderer targetSprite;
    [SerializeField] protected SpriteRenderer outline;
    [SerializeField] protected Light2D outlineLight;
    [SerializeField] protected string sortingLayer;
    [Space] [SerializeField] private Transform optionalYPosCheck;
    [SerializeField] private Interactable optionalLinkedInteract;
    private IRepairable linkedRepairable;
    private IUsable linkedUsable;
    private Collider2D interactableCollider;

    private IQuestMachineID machineID;

    private bool behindHidingZone = false;
    /// <summary>
    /// Links are looked up on parents only if not already set. targetSprite falls back to the
    /// nearest SpriteRenderer from this object upward.
    /// </summary>
    protected virtual void Start()
    {
        if (linkedRepairable == null)
        {
            linkedRepairable = GetComponentInParent<IRepairable>();
        }

        if (linkedUsable == null)
        {
            linkedUsable = GetComponentInParent<IUsable>();
        }

        if (targetSprite == null)
        {
            targetSprite = transform.GetComponentInParent<SpriteRenderer>();
        }

        buttonPrompt = InteractionButton.GetComponent<ButtonPrompt>();

        if (ButtonPrompt == null)
        {
            buttonPrompt = InteractionButton.AddComponent<ButtonPrompt>();
        }

        if (outline != null && targetSprite != null)
        {
            outline.sprite = targetSprite.sprite;
            outline.transform.position = targetSprite.transform.position;
            outline.sortingOrder = targetSprite.sortingOrder;
            outline.sortingLayerID = targetSprite.sortingLayerID;
            outlineLight = outline.GetComponentInChildren<Light2D>(true);
            // The prompt's light and the outline light both take the outline material's
            // _Outline_Color, so the glow matches the outline.
            buttonPrompt.GetComponentInChildren<Light2D>(true).color = outlineLight.color =
                outline.material.GetColor("_Outline_Color");
            if (outline.sprite != null)
            {
                // The light sits at half the sprite's right edge and a quarter of its top edge.
                // For bounds max (2, 4), that is local position (1, 1).
                outlineLight.transform.localPosition =
                    new Vector3(outline.sprite.bounds.max.x / 2, outline.sprite.bounds.max.y / 4);
            }
        }

        if (targetSprite != null && string.IsNullOrEmpty(sortingLayer))
        {
            sortingLayer = targetSprite.sortingLayerName;
        }

        // The outline is shown and then hidden at the end of the frame, so it starts out hidden.
        SetBorder(true, false);
        StartCoroutine(HideBorderAfterAFrame());

        // Every child sprite, including inactive ones, is moved to the resolved sorting layer.
        SpriteRenderer[] allSprites = GetComponentsInChildren<SpriteRenderer>(true);
        foreach (SpriteRenderer spriteRenderer in allSprites)
        {
            spriteRenderer.sortingLayerName = sortingLayer;
        }
    }

    protected System.Collections.IEnumerator HideBorderAfterAFrame()
    {
        yield return new WaitForEndOfFrame();
        SetBorder(false, false);
    }

    protected virtual void OnEnable()
    {
        PlayerController.OnHeldInteract += ActivateOutline;
        PlayerController.OnReleaseInteract += DeactivateOutline;
        // With no current target, overlaps that already exist when this object is enabled are run
        // through the enter logic.
        if (PlayerController.Instance != null && PlayerController.Instance.TargetInteract == null)
        {
            ManualColliderCheck();
        }

        machineID = GetComponentInParent<IQuestMachineID>();
        OtherIndicators = GetComponentInChildren<QuestIndicatorUI>(true);
        // The quest indicator stays hidden unless the icon is special or a quest machine ID sits
        // on a parent.
        if (!specialIcon && machineID == null && OtherIndicators != null)
        {
            OtherIndicators.gameObject.SetActive(false);
        }
    }

    public static void ManualColliderCheck()
    {
        if (PlayerController.Instance == null || PlayerController.Instance.Collider2D == null)
        {
            return;
        }

        // The buffer holds three results, so at most three overlapping Usable colliders, triggers
        // included, are considered. Empty slots stay null and are skipped.
        Collider2D[] results = new Collider2D[3];
        ContactFilter2D filter2D = new ContactFilter2D();
        filter2D.useTriggers = true;
        filter2D.SetLayerMask(LayerMask.GetMask("Usable"));
        Physics2D.OverlapCollider(PlayerController.Instance.Collider2D, filter2D, results);

        foreach (Collider2D coll in results)
        {
            if (coll == null)
            {
                continue;
            }
            Interactable it = coll.GetComponent<Interactable>();
            if (it == null)
            {
                continue;
            }
            it.OnTriggerEnter2D(PlayerController.Instance.Collider2D);
        }
    }

    public virtual void OnTriggerEnter2D(Collider2D collision)
    {
        if (targetSprite != null && string.IsNullOrEmpty(sortingLayer))
        {
            sortingLayer = targetSprite.sortingLayerName;
        }

        // Only the player counts, and only while it is on this object's sorting layer, so objects
        // on other layers cannot be targeted.
        if (!collision.CompareTag("Player") ||
            PlayerController.Instance.ObjectSprite.sortingLayerName != sortingLayer)
        {
            return;
        }

        if (PlayerController.Instance.Dragging == null)
        {
            CharacterController2D.State state = PlayerController.Instance.CharacterState;
            // Targets are taken only while the player is not dragging and is NORMAL or DODGING.
            // With optionalYPosCheck set, the player's y must be within 0.1 units of it: 2.05
            // against 2.0 passes, and 2.2 fails.
            if (state is CharacterController2D.State.NORMAL or CharacterController2D.State.DODGING)
            {
                if (optionalYPosCheck != null &&
                    Mathf.Abs(optionalYPosCheck.position.y - PlayerController.Instance.transform.position.y) > 0.1f)
                {
                    return;
                }

                // The object joins targetInteracts, with no duplicates, before the usability
                // check. It is therefore listed even when it cannot yet become the target.
                if (!PlayerController.Instance.targetInteracts.Contains(this))
                {
                    PlayerController.Instance.targetInteracts.Add(this);
                }

                // An unusable linked IUsable blocks targeting, except when the exact type is
                // NPCInteractable. GetType is compared exactly, so subclasses of NPCInteractable
                // are not exempt.
                if (linkedUsable != null && !linkedUsable.IsInteractable() &&
                    GetType() != typeof(NPCInteractable))
                {
                    return;
                }

                if (OtherIndicators != null)
                {
                    OtherIndicators.gameObject.SetActive(false);
                }
                PlayerController.Instance.TargetInteract = this;
            }
        }
    }

    protected void SetInteractionButton(bool activate)
    {
        // A prioritized repairable shows its window instead of the button while broken, or while
        // working if double interaction is allowed. In every other case it shows the button.
        if (linkedRepairable != null && linkedRepairable.PrioritizeInteraction())
        {
            bool repairableStatus = (linkedRepairable.GetStatus() == IRepairable.RepairStatus.BROKEN ||
                                     (linkedRepairable.AllowDoubleInteraction() &&
                                      linkedRepairable.GetStatus() == IRepairable.RepairStatus.WORKING));
            linkedRepairable.SimpleShowWindow(activate && repairableStatus);
            InteractionButton.SetActive(activate && !repairableStatus);
        }
        else if (linkedUsable != null)
        {
            // A linked usable shows the button only while it is interactable.
            InteractionButton.SetActive(linkedUsable.IsInteractable() && activate);
        }
        else if (linkedUsable == null && linkedRepairable == null)
        {
            // If a repairable is linked but not prioritized and no usable is linked, no branch
            // runs and the button keeps its state.
            InteractionButton.SetActive(activate);
        }
    }

    public void SetBorder(bool activate = true, bool andButton = false)
    {
        // Because && binds tighter than ||, this returns when there is no outline, or when there
        // is no target sprite and bypassTargetSpriteForInteraction is off.
        if (targetSprite == null && !bypassTargetSpriteForInteraction || outline == null)
        {
            return;
        }

        if (activate)
        {
            // The light covers the outline's layer and Ground. With a target sprite, that layer
            // becomes Outside when the sprite is on Outside, and Inside for any other layer.
            int targetSpriteLayerId = SortingLayer.NameToID(sortingLayer);
            if (targetSprite != null)
            {
                targetSpriteLayerId = targetSprite.sortingLayerName == "Outside"
                    ? SortingLayer.NameToID("Outside")
                    : SortingLayer.NameToID("Inside");
            }

            int groundLayerId = SortingLayer.NameToID("Ground");
            outlineLight.SetLayers(targetSpriteLayerId, groundLayerId);
        }

        if (andButton)
        {
            SetInteractionButton(activate);
            // With andButton, the outline shows only if SetInteractionButton left the button
            // active in the hierarchy.
            outline.gameObject.SetActive(activate && InteractionButton.activeInHierarchy);
        }
        else
        {
            outline.gameObject.SetActive(activate);
        }
    }

    public void ActivateOutline()
    {
        SetBorder();
    }

    public void DeactivateOutline()
    {
        PlayerController player = PlayerController.Instance;
        // Releasing interact keeps the outline while interact is still held, or while this object
        // or its linked one is the player's target.
        if (player == null || player.HoldingInteract ||
            player.TargetInteract == this ||
            (optionalLinkedInteract != null && player.TargetInteract == optionalLinkedInteract))
        {
            return;
        }

        SetBorder(false, true);
    }

    protected virtual void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            RemoveAsInteractable();
        }
    }

    public void RemoveAsInteractable()
    {
        if (PlayerController.Instance == null)
        {
            return;
        }

        if (PlayerController.Instance.targetInteracts.Contains(this))
        {
            PlayerController.Instance.targetInteracts.Remove(this);
        }

        if (PlayerController.Instance.TargetInteract == this)
        {
            PlayerController.Instance.TargetInteract = null;
            // The new target is the first listed object whose IsInteractable returns true; if none
            // qualifies, the target stays null.
            if (PlayerController.Instance.targetInteracts.Count > 0)
            {
                foreach (Interactable thing in PlayerController.Instance.targetInteracts)
                {
                    if (thing.IsInteractable())
                    {
                        PlayerController.Instance.TargetInteract = thing;
                        break;
                    }
                }
            }
        }

        InteractionButton.SetActive(false);

        Harvestable harvestable = GetComponentInParent<Harvestable>();
        if (OtherIndicators != null)
        {
            // The indicator returns for a special icon, or for a quest object that is not a
            // harvestable with Health at 0 or below.
            OtherIndicators.gameObject.SetActive(specialIcon ||
                                                 (machineID != null && 
                                                 (harvestable == null ||
                                                  (harvestable != null && harvestable.Health > 0))));
        }

        if (UIManager.Instance != null && UIManager.Instance.RepairableItemWindow.gameObject.activeInHierarchy)
        {
            UIManager.Instance.RepairableItemWindow.HideWindow(transform);
        }
    }

    protected virtual bool IsInteractable()
    {
        // Looks up the parent IUsable on each call rather than using the cached link; no IUsable
        // counts as interactable.
        IUsable usable = GetComponentInParent<IUsable>();
        return usable == null || usable.IsInteractable();
    }

    private void LateUpdate()
    {
        // While the target sprite stays hidden, this hides the prompt and indicator and drops this
        // object as the player's target, every frame.
        if (targetSprite != null && !targetSprite.enabled)
        {
            InteractionButton.SetActive(false);
            if (OtherIndicators != null)
            {
                OtherIndicators.gameObject.SetActive(false);
            }
            // This compares with this component, which is what the player stores as its target.
            if (PlayerController.Instance.TargetInteract == this)
            {
                PlayerController.Instance.TargetInteract = null;
            }
        }
        // This compares the y components of the two rotation quaternions, not Euler angles. A
        // difference above 0.01 copies the parent's world rotation into the local rotation.
        if (System.Math.Abs(transform.localRotation.y - transform.parent.rotation.y) > 0.01)
        {
            transform.localRotation = transform.parent.rotation;
        }
        // While the outline is visible, it copies the target sprite's sprite, order, rotation and
        // position every frame, so it tracks animation and movement.
        if (outline != null && targetSprite != null && outline.gameObject.activeInHierarchy)
        {
            outline.sprite = targetSprite.sprite;
            outline.sortingOrder = targetSprite.sortingOrder;
            outline.transform.rotation = targetSprite.transform.rotation;
            outline.transform.position = targetSprite.transform.position;
        }
    }

    private void OnDisable()
    {
        // RemoveAsInteractable runs first, so this is no longer the target when DeactivateOutline
        // checks and the outline can be hidden. The handlers are removed last.
        RemoveAsInteractable();
        DeactivateOutline();
        PlayerController.OnHeldInteract -= ActivateOutline;
        PlayerController.OnReleaseInteract -= DeactivateOutline;
    }
}
