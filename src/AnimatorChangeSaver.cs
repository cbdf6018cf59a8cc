/*
 * Saves and restores which AnimatorOverrideController an object uses, stored as an index into
 * possibleAnimators. Awake applies the stored data at once, and RecordData looks up the current
 * controller's index. When possibleSecondAnimators is filled, the same index also picks the second
 * animator on NPCAnimatorControlRotation, so the two arrays must line up entry for entry.
 */
using UnityEngine;
using PixelCrushers;

[RequireComponent(typeof(Animator))]
public class AnimatorChangeSaver : Saver
{
    public AnimatorOverrideController[] possibleAnimators;
    public AnimatorOverrideController[] possibleSecondAnimators;

    private AnimatorChangeData a_data = new AnimatorChangeData();
    private Animator animator;
    private NPCAnimatorControlRotation rotationControl;

    public override void Awake()
    {
        animator = GetComponent<Animator>();
        rotationControl = GetComponent<NPCAnimatorControlRotation>();
        ApplyData(SaveSystem.currentSavedGameData.GetData(key));
    }

    public override void ApplyData(string s)
    {
        var animatorData = SaveSystem.Deserialize<AnimatorChangeData>(s, a_data);
        // Deserialize is given the current a_data as its fallback, and a null result leaves the
        // controller untouched.
        if (animatorData == null) return;

        a_data = animatorData;

        if (possibleSecondAnimators == null || possibleSecondAnimators.Length == 0)
        {
            animator.runtimeAnimatorController = possibleAnimators[a_data.animatorIndex];
            return;
        }

        // With second animators configured but no rotation component, nothing is applied.
        if (rotationControl != null)
        {
            animator.runtimeAnimatorController = possibleAnimators[a_data.animatorIndex];
            rotationControl.secondAnimator = possibleSecondAnimators[a_data.animatorIndex];
        }
    }

    public override string RecordData()
    {
        // If no entry matches, the index already held in a_data is kept and saved again.
        for (int i = 0; i < possibleAnimators.Length; i++)
        {
            if (animator.runtimeAnimatorController == possibleAnimators[i] || (possibleSecondAnimators != null && possibleSecondAnimators.Length > 0 && animator.runtimeAnimatorController == possibleSecondAnimators[i])) 
            {
                a_data.animatorIndex = i;
                break;
            }
        }

        return SaveSystem.Serialize(a_data);
    }

    private void SetSimpleAnimator()
    {
        for (int i = 0; i < possibleAnimators.Length; i++)
        {
            if (animator.runtimeAnimatorController == possibleAnimators[i])
            {
                a_data.animatorIndex = i;
                break;
            }
        }
    }

    private void SetComplexAnimator()
    {

    }
}
