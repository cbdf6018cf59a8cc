/*
 * A 2D trigger zone that fades a post-processing volume in, hides cloud cover and switches to the
 * zone camera when a collider tagged Player enters, and reverses these on exit. Both trigger
 * handlers go through SetPlayerVisibility, which keeps the last target weight and the running
 * tween.
 */
using Cinemachine;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;

public class LowVisibility : MonoBehaviour
{
    [SerializeField]
    private CinemachineVirtualCamera lowVisibilityCamera;
    [SerializeField]
    private Volume ppVolume;
    [SerializeField]
    private float transitionDuration = 0.5f;
    [SerializeField]
    private float weightWithLight = 0.5f;

    private float lastWeight;
    private Sequence currentSequence;

    private void SetPlayerVisibility(bool inZone)
    {
        if (ppVolume == null)
            ppVolume = GetComponentInChildren<Volume>();

        // With the Lantern upgrade the volume only rises to weightWithLight (0.5 by default)
        // instead of the full weight 1.
        var maxWeight = PlayerPawn.CartUpgrades.Contains("Lantern") ? weightWithLight : 1;
        var weight = inZone ? maxWeight : 0;
        // Skips calls whose target is within 0.1 of the last one, so a repeated enter at the same
        // weight does not restart the fade or the camera switch.
        if (Mathf.Abs(weight - lastWeight) < 0.1f)
            return;

        lastWeight = weight;
        // Stops the previous fade so two tweens never write the volume weight at the same time.
        currentSequence.Kill();
        currentSequence = DOTween.Sequence();
        currentSequence.Insert(0, DOTween.To(() => ppVolume.weight, x => ppVolume.weight = x, weight, transitionDuration));

        CloudCover.Hide(inZone, transitionDuration);

        // The zone camera is used only when entering and when one is assigned; otherwise the main
        // scene camera is restored.
        if (lowVisibilityCamera != null & inZone)
            CameraManager.Instance.LookAtCamera(lowVisibilityCamera);
        else
            CameraManager.Instance.LookAtCamera(CameraManager.Instance.MainSceneCamera);

    }
    private void OnTriggerEnter2D(Collider2D col)
    {        
        if (!col.CompareTag("Player"))
            return;

        SetPlayerVisibility(true);
    }
    private void OnTriggerExit2D(Collider2D col)
    {
        if (!col.CompareTag("Player"))
            return;

        SetPlayerVisibility(false);
    }    
}
