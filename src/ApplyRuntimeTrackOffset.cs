/*
 * Stops the director on this object, then walks each output track of its timeline asset. Each
 * animation track whose binding is an Animator, or a GameObject carrying one, gets its position
 * and rotation offsets overwritten with the serialized values. Playback restarts only if the
 * director was set to play on awake.
 */
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine;

/// <summary>
/// Script to allow 3D transform tweaking for timelines.
/// </summary>
[RequireComponent(typeof(PlayableDirector))]
public class ApplyRuntimeTrackOffset : MonoBehaviour
{
    private PlayableDirector director;

    [SerializeField] public Vector3 newPosition;
    [SerializeField] public Quaternion newRotation;

    void Start()
    {
        director = GetComponent<PlayableDirector>();
        if (director == null)
        {
            return;
        }

        // Read before Stop, so a director that played on awake is restarted at the end and one
        // that did not stays stopped.
        bool wasPlayingOnAwake = director.playOnAwake;
        director.Stop();

        TimelineAsset timeline = director.playableAsset as TimelineAsset;
        if (timeline == null)
        {
            return;
        }

        foreach (var track in timeline.GetOutputTracks())
        {
            AnimationTrack animationTrack = track as AnimationTrack;
            if (animationTrack == null)
            {
                continue;
            }

            UnityEngine.Object binding = director.GetGenericBinding(animationTrack);
            if (binding == null)
            {
                continue;
            }

            // A track may be bound to the Animator itself or to its GameObject, so both casts are
            // tried; a track whose binding yields no Animator is left untouched.
            Animator animator = binding as Animator;
            GameObject boundGameObject = binding as GameObject;

            if (animator == null && boundGameObject != null)
            {
                animator = boundGameObject.GetComponent<Animator>();
            }

            if (animator == null)
            {
                continue;
            }

            // Each qualifying track gets the same offset, so several animation tracks in one
            // timeline all move to one position.
            animationTrack.position = newPosition;
            animationTrack.rotation = newRotation;
        }

        if (wasPlayingOnAwake)
        {
            director.Play();
        }
    }
}
