using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PixelCrushers;
using Elendow.SpritedowAnimator;
using System;

/// <summary>
/// Facilitates the actual fixing or breaking of an object
/// </summary>
[RequireComponent(typeof(CallSaveMethodsOnEvent))]
public class RepairableObject : Saver, IRepairable
{
    [Header("Repairable Object")]
    [SerializeField] protected IRepairable.RepairStatus status;
    /// <summary>
    /// Rebuilt after each action so the polygon shape follows the sprite's new look.
    /// </summary>
    [SerializeField] protected PolygonCollider2D optionalCollider;
    [Space(5)]
    [SerializeField] private SpriteAnimator foregroundAnimator;

    [Space(5)]
    [SerializeField] protected bool allowDoubleInteraction;
    /// <summary>
    /// Repairing removes these amounts from the inventory; breaking gives the same amounts back.
    /// </summary>
    [SerializeField] protected List<ItemQuantityCombo> items;

    /// <summary>
    /// Assigned only in ApplyData, so before save data is applied it stays null and the animator
    /// updates in repair and break are skipped.
    /// </summary>
    protected Animator animator; //An animator should be attached as well, even if it is just for a minor change
    [SerializeField] protected GameObject activateOnRepair;
    [SerializeField] protected GameObject deactivateOnRepair;

    [SerializeField] private Vector2 repairVfxOffset;

    //SFX variables
    [Space(5)]
    [SerializeField] private FMODUnity.EventReference OnRepairSFX;
    [SerializeField] private FMODUnity.EventReference OnBreakSFX;

    //Save variable
    private RepairableData r_data = new RepairableData();

    //Performed Repair Action
    public delegate void PerformedRepairAction();
    /// <summary>
    /// Static, so every listener hears every repair or break from any instance in the scene.
    /// </summary>
    public static event PerformedRepairAction OnPerformedRepairAction;

    protected Interactable interactable;

    /// <summary>
    /// A method to simply show the window, without the possibility to repair or break something
    /// </summary>
    public void SimpleShowWindow(bool activate)
    {
        if(interactable == null)
        {
            IRepairable.ShowWindow(transform, ref items, status, activate);
        } else
        {
            IRepairable.ShowWindow(interactable.transform, ref items, status, activate);
        }
    }
    public override void OnEnable()
    {
        base.OnEnable();
        // The second test is always true when the first is, so this only fetches the interactable
        // when none is cached.
        if (interactable == null && !(interactable is Interactable))
        {
            interactable = GetComponentInChildren<Interactable>();
        }
    }

    /// <summary>
    /// Called to repair a repairable object. Should only be called from behind an interactable. 
    /// Performs all actions that should happen (actually repairing, sfx, vfx etc.)
    /// </summary>
    public virtual void OnRepair()
    {
        //Double interactable is not allowed and repaired already -> return
        if (status == IRepairable.RepairStatus.WORKING && !allowDoubleInteraction)
            return;

        // True repairs a BROKEN object; false breaks a WORKING one, which needs
        // allowDoubleInteraction to reach this line.
        bool shouldRepair = status == IRepairable.RepairStatus.BROKEN;

        //Check whether either the player has enough of the items to make the repair or whether the inventory will have space for more items
        if (!CheckInventory(shouldRepair))
        {
            return;
        }

        //set the status of the object
        status = shouldRepair ? IRepairable.RepairStatus.WORKING : IRepairable.RepairStatus.BROKEN;

        //Perform repair action
        StartCoroutine(PerformActionWithVFX(shouldRepair));

        //Sound choice
        if (shouldRepair)
        {
            if (OnRepairSFX.IsNull) // --- Only repairing has a standard SFX, because it has an obvious action that can be described accurately. For other specific objects, a sfx should be given by an INSPECTOR
            {
                // The fallback is stored back into the field, so later repairs reuse it.
                OnRepairSFX = FMODUnity.RuntimeManager.PathToEventReference("event:/Actions/Repair Item");
            }
            FMODUnity.RuntimeManager.PlayOneShotAttached(OnRepairSFX, gameObject);
        }
        else if (!shouldRepair && !OnBreakSFX.IsNull)
        {
            FMODUnity.RuntimeManager.PlayOneShotAttached(OnBreakSFX, gameObject); 
        }

        //Update interactable border and interactability if an interactable is attached to any part of the structure
        if (interactable == null && !(interactable is Interactable))
        {
            interactable = GetComponentInChildren<Interactable>();
        }

        if (interactable == null)
        {
            // The window stays available while the object is broken or still allows another
            // interaction.
            IRepairable.ShowWindow(transform, ref items, status, status == IRepairable.RepairStatus.BROKEN || PrioritizeInteraction());
        } else
        {
            IRepairable.ShowWindow(interactable.transform, ref items, status, status == IRepairable.RepairStatus.BROKEN || PrioritizeInteraction());
        }
        
        // Raised after the status change, so listeners such as PuzzleReaction read the new state.
        OnPerformedRepairAction?.Invoke();
    }

    private IEnumerator PerformActionWithVFX(bool shouldRepair)
    {
        //Perform VFX
        GameObject newVFX = Instantiate(GameManager.Instance.RepairVFX, activateOnRepair == null ? transform : activateOnRepair.transform);
        // The offset is added in world space after the VFX is parented.
        newVFX.transform.position += (Vector3)repairVfxOffset; //Add offset for better corresponding to this specific object

        //Set both sorting layers to match the layer of the prefab it replaces ("Player" is just a placeholder for where the item should hover) so that the animation is always on the correct Sorting Layer in the Inspector
        Renderer vfxRenderer = newVFX.GetComponent<Renderer>();
        // Expects the repair VFX prefab to have a Renderer on its root and on its first child.
        Renderer childRenderer = newVFX.transform.GetChild(0).GetComponent<Renderer>(); //0 is used, because the repair sprite in the prefab is the first child
        vfxRenderer.sortingLayerID = childRenderer.sortingLayerID = PlayerController.Instance.SpriteRenderer.sortingLayerID;

        // Short wait so the VFX starts before the object changes state.
        yield return new WaitForSeconds(0.125f);

        //Actual repair action
        if (shouldRepair)
        {
            PerformRepair();
        } else
        {
            PerformBreak();
        }

        //Replace collider if given
        if (optionalCollider != null)
        {
            // Extra wait before the collider is rebuilt.
            yield return new WaitForSeconds(0.25f); //Leave enough time to walk out before being capable of interacting and fixing again

            var obj = optionalCollider.gameObject;
            // Destroy takes effect at the end of the frame, so the old and new collider briefly
            // exist together.
            Destroy(optionalCollider);
            optionalCollider = obj.AddComponent(typeof(PolygonCollider2D)) as PolygonCollider2D;
        }

        // The VFX is removed 5 seconds after this point, giving about 5.4 seconds in all when a
        // collider is rebuilt.
        yield return new WaitForSeconds(5f);
        //Destroy VFX again
        Destroy(newVFX);
    }

    private bool CheckInventory(bool repair)
    {
        if (repair)
        {
            foreach (ItemQuantityCombo i in items)
            {
                if (GameManager.Instance.PlayerInventory.CheckInventoryForItem(i.item) < i.quantity)
                {
                    return false;
                }
            }
        }
        else //Check whether the player has enough space to add these items
        {
            foreach (ItemQuantityCombo i in items)
            {
                // Each item is checked alone, so the combined space for several items is not
                // checked.
                if (!GameManager.Instance.PlayerInventory.CheckInventoryForSpace(i.item, i.quantity))
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// The item check happened earlier in OnRepair, so items are removed here without another
    /// check.
    /// </summary>
    private void PerformRepair()
    {
        //Remove repair items
        foreach (ItemQuantityCombo item in items)
            GameManager.Instance.PlayerInventory.RemoveItemFromPlayerInventory(item.item, item.quantity);

        if (animator != null)
            animator.SetBool("Repaired", true);

        if (activateOnRepair != null)
            activateOnRepair.SetActive(true);

        if (deactivateOnRepair != null)
            deactivateOnRepair.SetActive(false);

        //Deactivate current interactable if its only used once
        if (!allowDoubleInteraction)
        {
            IUsable usable = GetComponent<IUsable>();
            if (interactable == null && !(interactable is Interactable))
            {
                interactable = GetComponentInChildren<Interactable>();
            }
            // If an Interactable child exists, the object stays interactable only if it also has an
            // IUsable component.
            if (interactable != null)
                interactable.gameObject.SetActive(usable != null); //However, if it is usable, the interactable remains
        }

        //Start foreground animation
        if (foregroundAnimator != null)
            foregroundAnimator.Play((animator != null ? animator.gameObject : gameObject).name.Replace(" ", "_") + "_Repaired");

        //Update interactable border and interactability if an interactable is attached
        if (GetComponent<IUsable>() != null)
        {
            Interactable inter = GetComponentInChildren<Interactable>();
            inter.InteractionButton.SetActive(true);
            inter.SetBorder(true);
        }

        // Send a message
        MessageSystem.SendMessage(this, "Repaired", gameObject.name);
    }

    private void PerformBreak()
    {
        //Give broken things back (funny flow to make it work for any type of repairable object, even when it just adds and removes when broken)
        foreach (ItemQuantityCombo item in items)
            GameManager.Instance.PlayerInventory.AddItemToPlayerInventory(item.item, item.quantity);

        if (animator != null)
            animator.SetBool("Repaired", false);

        if(activateOnRepair != null)
            activateOnRepair.SetActive(false);

        if (deactivateOnRepair != null)
            deactivateOnRepair.SetActive(true);

        //Start foreground animation
        if (foregroundAnimator != null)
            foregroundAnimator.Play((animator != null ? animator.gameObject : gameObject).name.Replace(" ", "_") + "_Broken");

        //Update interactable border and interactability if an interactable is attached
        if (GetComponent<IUsable>() != null)
        {
            Interactable inter = GetComponentInChildren<Interactable>();
            inter.InteractionButton.SetActive(false);
            inter.SetBorder(false);
        }

        // Send a message
        MessageSystem.SendMessage(this, "Broke", gameObject.name);
    }


    #region Multiple Interactions Override + Status Check Out

    /// <summary>
    /// Returns the current status of the repairable object
    /// </summary>
    /// <returns> The current status of the repairable object (BROKEN/WORKING) </returns>
    public IRepairable.RepairStatus GetStatus()
    {
        return status;
    }

    /// <summary>
    /// Selectively activated for this specific instance - returns whether it is allowed to perform multiple interactions on this repairable object
    /// </summary>
    /// <returns> Boolean value declaring whether an object is allowed to be double interacted with</returns>
    public virtual bool AllowDoubleInteraction()
    {
        return allowDoubleInteraction;
    }

    /// <summary>
    /// Returns whether an object should get the highest interactable priority when being close to two different interactables at the same time (ex. a moving platform lever overlapping with a broken railing)
    /// </summary>
    /// <returns> Boolean value declaring whether an object should be prioritized for interacting </returns>
    public bool PrioritizeInteraction()
    {
        // Broken objects, and those that can be used again, win when overlapping another
        // interactable.
        return (GetStatus() == IRepairable.RepairStatus.BROKEN || AllowDoubleInteraction());
    }

    #endregion

    #region SAVE-TO-DATA METHODS

    /// <summary>
    /// Records current repair status to the r_data variable
    /// </summary>
    public override string RecordData()
    {
        r_data.status = status;
        // Marks the record so ApplyData can tell a saved status from default data.
        r_data.hasStatus = true;

        //Save the information
        return SaveSystem.Serialize(r_data);
    }

    /// <summary>
    /// Sets the received status from the data, applies it to the variable and applies knowledge gained from data.
    /// </summary>
    /// <param name="s"> The value from the r_data variable in string format. </param>
    public override void ApplyData(string s)
    {
       
        // r_data is given as the fallback when deserialization fails.
        RepairableData data = SaveSystem.Deserialize<RepairableData>(s, r_data);

        if (data != null)
        {
            r_data = data;

            if (r_data.hasStatus)
            {
                status = r_data.status;
            }
            
            // The animator is looked up here because ApplyData can run before anything else has
            // assigned it.
            if(animator == null)
                animator = GetComponent<Animator>();

            // Only the repaired flag is set; a loaded BROKEN status keeps whatever value the
            // animator had.
            if (status == IRepairable.RepairStatus.WORKING && animator != null)
                animator.SetBool("Repaired", true);
            

            // deactivateOnRepair and the interactable are not restored from saved data; only
            // activateOnRepair follows the status.
            if (activateOnRepair != null)
                activateOnRepair.SetActive(status == IRepairable.RepairStatus.WORKING);
        } 
    }
    #endregion
}
