/*
 * Turns a child Light2D off while its object's screen position lies more than offscreenDistance
 * pixels outside the screen. That position is recomputed at the end of a frame only after the
 * camera has moved.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class HideLightsOffscreen : MonoBehaviour
{
    public int offscreenDistance = 350;

    private Light2D light2D;
    private Camera cachedCamera;

    /// <summary>
    /// Both fields start far to the left, so the first Update normally starts a recompute, and the
    /// light stays off until a real screen position arrives.
    /// </summary>
    private Vector3 lastCameraPos = new Vector3(-6000f, 0f, 0f);
    private Vector3 screenPos = new Vector3(-6000f, 0f, 0f);

    private void Start()
    {
        light2D = GetComponentInChildren<Light2D>();
        cachedCamera = Camera.main;
    }

    private void Update()
    {
        if (lastCameraPos != cachedCamera.transform.position) StartCoroutine(UpdateCameraPosition());

        bool onScreen = screenPos.x > -offscreenDistance && screenPos.x < Screen.width + offscreenDistance
            && screenPos.y > -offscreenDistance && screenPos.y < Screen.height + offscreenDistance;

        light2D.enabled = onScreen;
    }

    private IEnumerator UpdateCameraPosition()
    {
        yield return new WaitForEndOfFrame();

        lastCameraPos = cachedCamera.transform.position;
        screenPos = cachedCamera.WorldToScreenPoint(transform.position);
    }
}
