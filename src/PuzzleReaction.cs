using Elendow.SpritedowAnimator;
using UnityEngine;

public class PuzzleReaction : MonoBehaviour
{
    /// <summary>
    /// Every listed repair must not be BROKEN and every listed recipient must be solved before the
    /// reaction fires.
    /// </summary>
    [SerializeField] private RepairableObject[] repairsNeeded;
    [SerializeField] private ItemRecipient[] recipientsNeeded;

    [Space(5)]
    [SerializeField] private SpriteAnimator animator;
    [SerializeField] private SpriteAnimation repairedAnimation;
    [SerializeField] private GameObject gameObjectToWatch;
    [SerializeField] private Behaviour componentToWatch;
    /// <summary>
    /// The watched object and component are held at the opposite value until the solution is
    /// reached.
    /// </summary>
    [SerializeField] private bool stateAfterSolution;

    //SFX variables
    [Space(5)]
    [SerializeField] private FMODUnity.EventReference LoopingSFX;
    protected FMOD.Studio.EventInstance SFXInstance;

    private void OnEnable()
    {
        //Add callbacks
        PixelCrushers.SaveSystem.saveDataApplied += CheckSolution;
        RepairableObject.OnPerformedRepairAction += CheckSolution;
        ItemRecipient.OnTriedSolution += CheckSolution;

        // The sound starts before the check so that a puzzle already solved on enable stops it
        // again straight away.
        StartLoopingSFX(); // This will start immediately if no checks are needed before, otherwise will play after CheckSolution has been called.

        // Checked at once so a puzzle already solved from loaded data reacts without waiting for
        // an event.
        CheckSolution();
    }

    private void OnDisable()
    {
        // Stopping before unsubscribing means the sound never outlives the component.
        StopLoopingSFX(); // No matter the state of the object, on disable, stop the sfx that has been played.

        //Remove callbacks
        PixelCrushers.SaveSystem.saveDataApplied -= CheckSolution;
        RepairableObject.OnPerformedRepairAction -= CheckSolution;
        ItemRecipient.OnTriedSolution -= CheckSolution;
    }

    public void CheckSolution()
    {
        // Reset to the unsolved state on every call; the lines after the checks set it back once
        // all conditions hold.
        if (gameObjectToWatch != null)
            gameObjectToWatch.SetActive(!stateAfterSolution);
        if(componentToWatch != null)
            componentToWatch.enabled = !stateAfterSolution;

        // Leaves at the first unmet condition, keeping the unsolved state just set.
        foreach (RepairableObject obj in repairsNeeded)
        {
            if (obj.GetStatus() == IRepairable.RepairStatus.BROKEN)
                return;
        }

        foreach (ItemRecipient recipient in recipientsNeeded)
        {
            if (!recipient.Solved)
                return;
        }

        //Stop sfx
        StopLoopingSFX();

        //Overall solution reached, play final animation, if any
        if (repairedAnimation != null)
            animator.Play(repairedAnimation, true);

        //Perform final state change
        if (gameObjectToWatch != null)
            gameObjectToWatch.SetActive(stateAfterSolution);
        if (componentToWatch != null)
            componentToWatch.enabled = stateAfterSolution;
    }

    #region SFX Methods

    private void StartLoopingSFX()
    {
        // Guarding on isValid stops a second enable from starting a duplicate loop.
        if(LoopingSFX.IsNull || SFXInstance.isValid()) // No sfx to play, or one already playing on loop.
        {
            return;
        }

        SFXInstance = FMODUnity.RuntimeManager.CreateInstance(LoopingSFX);
        FMODUnity.RuntimeManager.AttachInstanceToGameObject(SFXInstance, transform, false);

        SFXInstance.start();
    }

    private void StopLoopingSFX()
    {
        if (!SFXInstance.isValid())
        {
            return; // No active sfx instance, so nothing to stop.
        }

        //We always stop the looping sfx, once this object's state has changed
        SFXInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        
        // Release after the stop so FMOD frees the instance once its fade-out completes.
        SFXInstance.release();
    }

    #endregion
}
