/*
 * Lets the player read a piece of text or an image. Unlike the base UsableObject interaction, it
 * neither blocks the controller state nor sets UsedBy. It stops the player, optionally turns them,
 * swaps the three use animations into the player's override controller, and plays the start sound.
 * After the build-up clip's length it opens the text reader with the text, image and action.
 */
using UnityEngine;
using UnityEngine.Events;

public class ReadableInformation : UsableObject
{
    [Header("Text Reader")]
    [SerializeField] bool forceDirection;
    [SerializeField] CharacterController2D.DirectionFacing directionToFace;
    [Space(5)]
    [SerializeField] TextReader.TextType typeOfText;
    [SerializeField] PixelCrushers.StringField textToShow;
    [SerializeField] Sprite imageToShow;
    [SerializeField] UnityEvent action;

    public override void OnInteract()
    {
        PlayerController.Instance.StopMovement();

        //--- SET DIRECTION
        if (forceDirection)
        {
            PlayerController.Instance.FaceDirection(directionToFace.ToString());
        }

        //--- SET ANIMATION(S)
        AnimatorOverrideController overrideController = PlayerController.Instance.Animator.runtimeAnimatorController as AnimatorOverrideController;

        // animations needs at least three clips, which fill the build-up, loop and wind-down slots
        // in that order.
        overrideController[buildUpAnimation] = animations[0];
        overrideController[animationToOverride] = animations[1];
        overrideController[windDownAnimation] = animations[2];

        //Play any interaction start sound or visual effect
        if (!startInteractionSFX.IsNull)
            FMODUnity.RuntimeManager.PlayOneShotAttached(startInteractionSFX, gameObject);

        PlayerController.Instance.Animator.SetBool("IsUsingItem", true); // <- needed to allow transition to build up animation

        //Show text after the build up animation is finished.
        float transitionTime = overrideController[buildUpAnimation].length;
        // Invoke finds the method by its name, so renaming OpenText breaks this call without any
        // warning; a 0.5 s build-up clip opens the text 0.5 s later.
        Invoke("OpenText", transitionTime);
    }

    private void OpenText()
    {
        UIManager.Instance.TextReader.ShowText(typeOfText, textToShow.value, imageToShow, action);
    }
}
