using FMODUnity;
using PixelCrushers.DialogueSystem;
using UnityEngine;

/// <summary>
/// Used to manually play FMOD sounds from animations on already placed character animals.
/// </summary>
public class MakePetAnimalSound : StateMachineBehaviour
{
    [SerializeField] private EventReference sfxPathOx;
    [SerializeField] private EventReference sfxPathMilo;
    
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Meant to be used only while talking to the animal
        if (DialogueManager.Instance.currentConversant == null)
        {
            return;
        }

        // Attach FMOD sound to the animal
        EventReference eventToPlay;
        // Matched on the exact GameObject name. Any other conversant plays nothing.
        switch (DialogueManager.Instance.currentConversant.name)
        {
            case "OX":
                eventToPlay = sfxPathOx;
                break;
            case "MILO":
                eventToPlay = sfxPathMilo;
                break;
            
            default:
                return;
        }
        
        // An unassigned reference plays nothing.
        if (eventToPlay.IsNull)
            return;

        // Attached so the sound follows the animal as it moves.
        RuntimeManager.PlayOneShotAttached(eventToPlay, DialogueManager.Instance.currentConversant.gameObject);
    }
}
