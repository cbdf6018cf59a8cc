/*
 * Copies the main camera's orthographic size onto this camera after every frame's updates.
 */
using UnityEngine;

public class WorldUICamera : MonoBehaviour
{
    Camera thisCamera;

    private void OnEnable()
    {
        thisCamera = GetComponent<Camera>();
    }

    private void LateUpdate()
    {
        if (Camera.main != null)
            thisCamera.orthographicSize = Camera.main.orthographicSize;
    }
}
