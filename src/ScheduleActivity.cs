/*
 * Serializable description of one scheduled NPC activity. It records the usable type to use and
 * the hour it ends, where it takes place, sleep and animation clip overrides, and optional random
 * repetition with facing and timing. ScheduleDay holds these in lists, and NPCAgent reads
 * InLocation when checking location.
 */
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
public class ScheduleActivity
{
    public AIUsable.UsableType use;
    public float StopDistance = 0.1f;
    public int endHour;
    public bool blockInteractionDuringAction;

    [Space] 
    public BuildingLocation InLocation;
    public Collider2D SpecificArea;
    
    [Space]
    public bool sleep;
    public AnimationClip transitionIn;
    public AnimationClip idleReplace;
    public AnimationClip transitionOut;

    [Space]
    public bool randomRepeat;
    public bool faceDirection;
    public CharacterController2D.DirectionFacing directionToFace;
    /// <summary>
    /// The constructor defaults this to -1, while an inspector-created entry starts at 0.
    /// </summary>
    public int idleLoopToPlay;
    public float[] timeRangeInBetweenRepeats;
    
    public ScheduleActivity(AIUsable.UsableType use, int endHour, AnimationClip transitionIn, AnimationClip idleReplace, AnimationClip transitionOut, 
                            float stopDistance = 0.1f, bool randomRepeat = false, int idleLoopToPlay = -1)
    {
        this.use = use;
        this.endHour = endHour;
        this.transitionIn = transitionIn;
        this.idleReplace = idleReplace;
        this.transitionOut = transitionOut;
        this.StopDistance = stopDistance;
        this.randomRepeat = randomRepeat;
        this.idleLoopToPlay = idleLoopToPlay;
        // The constructor takes no argument for this flag and always sets it to false; location,
        // area, sleep and facing keep their field defaults.
        blockInteractionDuringAction = false;
    }
}
