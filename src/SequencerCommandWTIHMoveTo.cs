using System.Collections;
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.SequencerCommands;
using UnityEngine;


/*
Add a SequenceMoveTo with Target as the subject NPC (first question path), Destination as the official MoveTo destination (second question path), and optional speed (3rd field, defaults to RunSpeed if left blank). Once finished, adjust the facing direction canonically. NOW TIME BASED CUTSCENES!!!! Periods, commas, and quotation marks are optional (granted you are not using CutsceneSkip outside as it messes up the timeline bugs, and you will need some quotation marks for arguments), but make sure parameters are appropriately spaced. Build automatically adjusts from run to walk animation when you are on a slope, as well as reduces speed minorly. Arguments includes whether or not StopAtDestination defaults to true if left blank, whether or not the NPC should face the direction defaulting to true if left blank (NPC does not need to exist yet in this sequence i.e. MoveTo at a certain destination), and whether the sequence should block letting WaitForMovement everything else go in the queue defaulting to false if left blank. Finally, it will not let you end the sequence until you move at least close enough to the point. Use the NPC's name if you want them to run.
*/
public class SequencerCommandWTIHMoveTo : SequencerCommand
{
    public void Start()
    {
        // Parameter 0 is the destination and parameter 1 the character that moves.
        Transform target = GetSubject(0);
        CharacterController2D subject = GetSubject(1)?.GetComponent<CharacterController2D>();

        // Parameters are given in the feild on the right (looks like single line quotes are required button)
        float speed = GetParameterAsFloat(2, -1f);
        bool faceDirection = GetParameterAsBool(3, true);
        bool stopAtDestination = GetParameterAsBool(4, true);
        string animation = GetParameter(5);

        // Prevents our subject from getting into a wall
        subject.InCutsceneSequence = true;

        // Faces the destination before moving, using only the x positions.
        if (faceDirection)
            subject.FaceDirection(target.gameObject.transform.position.x < subject.transform.position.x ? "LEFT" : "RIGHT");

        // Rotation is locked during the move and the earlier value is restored when the move ends.
        bool previousCanRotate = subject.CanRotate;
        subject.CanRotate = false;

        if (subject != null && !string.IsNullOrEmpty(animation))
        {
            subject.Animator.Play(animation);
        }

        // Move our subject and wait for them to reach their destination
        subject.StartCoroutine(AnimatedMoveTowardsPoint(subject, target.gameObject, speed, previousCanRotate, stopAtDestination));
        // When not stopping at the destination, the sequence continues at once while the coroutine
        // keeps moving the character.
        if (!stopAtDestination) Stop();
    }

    //Key Point: Coroutine; prevents layers from breaking because destination isn't set.
    public IEnumerator AnimatedMoveTowardsPoint(CharacterController2D subject, GameObject target, float speed, bool previousCanRotate, bool stopAtDestination)
    {
        // Runs only when speed is above WalkSpeed.
        subject.SetRun(speed > subject.WalkSpeed);
        NPCAgent NPCSubject = subject.GetComponent<NPCAgent>();
        if (NPCSubject != null) NPCSubject.Target = target;

        do
        {
            // Move towards target
            subject.InCutsceneSequence = !subject.MoveTowards(target, 0.1f, speed, true);

            // Switch NPC's CharacterControllerState so they don't mess with the Player's or other NPC's walking animations (VERY IMPORTANT!) =]
            if (subject.CharacterState != CharacterController2D.State.CONVERSATION)
                subject.SwitchCharacterControllerState(CharacterController2D.State.CONVERSATION);

            yield return new WaitForFixedUpdate();
        }
        while (subject.InCutsceneSequence);

        subject.CanRotate = previousCanRotate;
        subject.StopMovement();
        subject.SetDirection(0);
        subject.velocity = Vector2.zero;
        subject.SetRun(false);

        // Stop comes after movement is cleared so the next sequence step sees the character at
        // rest.
        if (stopAtDestination) Stop();

        // Switch NPC's CharacterControllerState back to NORMAL if conversation is finished, this may not cover all cases
        if (DialogueManager.Instance.activeConversation == null && subject.CharacterState == CharacterController2D.State.CONVERSATION)
            subject.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
    }
}
