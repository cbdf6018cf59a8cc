using System.Collections;
using PixelCrushers.DialogueSystem.SequencerCommands;
using UnityEngine;


/*
ADVISORY: You will run into issues if you do not have a SequencerCommandPlayAnimation at the end of a SequenceJump for NPCs! Otherwise, the NPC will freeze in their idle state throughout the animation!
Select type = CutsceneJump, initial direction = -1 or 1 (or first value as dictated in SequencerCommandPlayAnimation), all other settings left default.
Assuming that the CutsceneJump is the last command, add SequencerCommandPlayAnimation with the same settings as described in MoveTo command above, then Stop.
Adjust number of facDirs accordingly if script does not reference animation with the same name. Also ensure suffix is "Jump" and "Cutscene" for jumps to protect from collider bugs.
*/

public class SequencerCommandWTIHJump : SequencerCommand
{
    Transform target;
    string animationState;
    CharacterController2D subject;

    int direction;
    bool firstFrame;

    public void Start()
    {
        // If the subject has no CharacterController2D the coroutine start throws.
        subject = GetSubject(0)?.GetComponent<CharacterController2D>();
        //Parameters are given in the feild on the right (looks like single line quotes are required button)
        direction = GetParameterAsInt(1, 1);
        subject.StartCoroutine(CutsceneJump());
    }

    private IEnumerator CutsceneJump()
    {
        subject.SetSlideDirection(direction);
        subject.Animator.SetTrigger("Jump");
        subject.InCutsceneSequence = true;

        // Waits for the jump to start DODGING and then leave it; if the state never becomes
        // DODGING, the command never stops.
        yield return new WaitUntil(() => subject.CharacterState == CharacterController2D.State.DODGING);
        yield return new WaitUntil(() => subject.CharacterState != CharacterController2D.State.DODGING);

        // The command is stopped before movement is cleared; the coroutine runs on the subject, so
        // it keeps going after the command ends.
        Stop();
        subject.InCutsceneSequence = false;
        subject.StopMovement();
        subject.SetDirection(0);
    }
}
