/*
 * Each public method plays one FMOD event for a character action. Footsteps build an event path
 * from the object's layer and set its parameters from the CharacterController2D's last ground and
 * running state. Dodge, ladder and roar calls fire one-shot events, some of them attached to the
 * player rather than to this object. Footsteps and roars can also shake the camera through
 * Cinemachine impulse sources.
 */
using FMODUnity;
using UnityEngine;
using FMOD.Studio;
using Cinemachine;

public class CharacterSoundPlayer : MonoBehaviour
{
    [SerializeField] bool isBackgroundNPC, isBigNPC;
    [SerializeField] EventReference specialFootstep;
    [SerializeField] CinemachineImpulseSource impulseSource, secondaryImpulseSource;
    FMOD.Studio.EventInstance footstepInstance; 
    CharacterController2D controller2D;

    /// <summary>
    /// Returns with no sound for background NPCs, during the first ten frames after a scene load,
    /// and when there is no controller or no recorded ground. Example: on layer "NPC" with isBigNPC
    /// set, the path becomes "event:/Footsteps/BIG NPC Footsteps Group".
    /// </summary>
    public void PlayFootstepFX()
    {
        if (isBackgroundNPC || SceneHandler.FramesSinceLoad < 10) return;
        // The controller is looked up on the first call and cached.
        if (controller2D == null) controller2D = GetComponent<CharacterController2D>();
        if (controller2D == null || string.IsNullOrEmpty(controller2D.LastGround)) return;

        string SFXToPlay = "event:/Footsteps/";
        string currentLayer = LayerMask.LayerToName(gameObject.layer);

        if(isBigNPC) currentLayer = "Big " + currentLayer;
        SFXToPlay += currentLayer.ToUpper() + " Footsteps Group";

        // An assigned specialFootstep replaces the layer-derived path entirely.
        var footstepInstance = specialFootstep.IsNull ? RuntimeManager.CreateInstance(SFXToPlay) : RuntimeManager.CreateInstance(specialFootstep);
        RuntimeManager.AttachInstanceToGameObject(footstepInstance, transform);

        if(impulseSource != null) ImpulseOverride.GenerateImpulse(impulseSource, 1f);

        // fetching NPC sortingLayer to compute the footstep volume
        if(currentLayer == "NPC")
        {
            // This branch is reached only when isBigNPC is false, because the "Big " prefix is
            // added before the check. Ducking is 0 when the NPC shares the player's sorting layer
            // and 1 otherwise.
            var sameLayer = PlayerController.Instance.SpriteRenderer.sortingLayerName == controller2D.SpriteRenderer.sortingLayerName;
            footstepInstance.setParameterByName("FootstepDucking", sameLayer ? 0 : 1);
        }

        footstepInstance.setParameterByNameWithLabel("Terrain", controller2D.LastGround);
        footstepInstance.setParameterByName("IsRunning", controller2D.IsRunning ? 1 : 0);

        footstepInstance.start();
        // Releasing right after start lets FMOD free the instance once it finishes, so no handle
        // is kept.
        footstepInstance.release();
    }

    public void PlayDodgeFX()
    {
        // The event name comes from the GameObject's name in upper case; an object named "Hero"
        // plays "event:/Actions/Dodges/HERO Dodge".
        RuntimeManager.PlayOneShotAttached("event:/Actions/Dodges/" + this.gameObject.name.ToUpper() + " Dodge", this.gameObject);
    }

    public void PlayGrabLadderFX()
    {
        // The grip and whoosh sounds attach to the player no matter which character calls them;
        // the step sound is not attached to any object.
        RuntimeManager.PlayOneShotAttached("event:/Actions/Movement/Ladder Climbing Grip", PlayerController.Instance.gameObject);
    }

    public void PlayLadderStepFX()
    {
        RuntimeManager.PlayOneShot("event:/Actions/Movement/Ladder Climbing Step");
    }

    public void PlayLadderWhooshFX()
    {
        RuntimeManager.PlayOneShotAttached("event:/Actions/Movement/Ladder Climbing Whoosh", PlayerController.Instance.gameObject);
    }

    public void PlayRoarFX()
    {
        RuntimeManager.PlayOneShotAttached("event:/Actions/Dragon Roar", gameObject);

        // The roar uses the secondary impulse source, kept apart from the footstep impulse.
        if(secondaryImpulseSource != null) secondaryImpulseSource.GenerateImpulse();
    }
}
