/*
 * Sets up the Cinemachine virtual camera on this object when it starts. It caches the camera's
 * body component (a framing transposer, or else a plain transposer) and its confiner, and it can
 * set the camera to follow the player. It also records the starting lens size and offset. If the
 * camera is flagged as the main scene camera, it registers it with CameraManager, makes it the
 * live camera, and may rewrite the bottom edge of the confiner polygon.
 */
using Cinemachine;
using DG.Tweening;
using UnityEngine;

public class CMManager : MonoBehaviour
{
    [SerializeField] private bool mainSceneCamera = false;
    [SerializeField] private float lowestYBoundary = -1.5f;
    public bool followPlayer = false;

    private CinemachineVirtualCamera cinemachineCam;
    private CinemachineFramingTransposer framingTransposer;
    private CinemachineTransposer transposer;
    private CinemachineConfiner confiner;

    private float defaultOrthoSize;
    private Vector3 defaultFrameOffset;

    /// <summary>
    /// Gets a reference to the cam's Transposer, then updates the camera to follow the Player Character.
    /// </summary>
    public void Start()
    {
        cinemachineCam = GetComponent<CinemachineVirtualCamera>();
        framingTransposer = cinemachineCam.GetCinemachineComponent<CinemachineFramingTransposer>();

        // The framing transposer takes precedence, so the plain transposer is looked up only when
        // there is no framing transposer.
        if (framingTransposer == null)
            transposer = cinemachineCam.GetCinemachineComponent<CinemachineTransposer>();

        if (confiner == null)
            confiner = cinemachineCam.GetComponent<CinemachineConfiner>();

        if (followPlayer)
            cinemachineCam.Follow = PlayerController.Instance == null ? PlayerPawn.Instance.transform : PlayerController.Instance.transform;

		defaultOrthoSize = cinemachineCam.m_Lens.OrthographicSize;

        if (transposer != null || framingTransposer != null)
            defaultFrameOffset = framingTransposer == null ? transposer.m_FollowOffset : framingTransposer.m_TrackedObjectOffset;

        if (mainSceneCamera)
        {
            CameraManager.Instance.MainSceneCamera = cinemachineCam;
            CameraManager.Instance.LookAtCamera(cinemachineCam);

            if (confiner != null)
            {
                // Allow camera to go lower below boundaries than normal
                if ((confiner.m_BoundingShape2D as PolygonCollider2D).GetPath(0)[2].y < -1f)
                {
                    PolygonCollider2D toModify = (confiner.m_BoundingShape2D as PolygonCollider2D);
					Vector2[] points = toModify.GetPath(0);
					// The third and fourth path points get y = lowestYBoundary while keeping their
					// x, so the path must have at least four points. For example, a third point at
					// y = -2 moves both bottom points to y = -1.5 with the default value.
					toModify.SetPath(0, new Vector2[] { points[0], points[1], new Vector2(points[2].x, lowestYBoundary), new Vector2(points[3].x, lowestYBoundary) });
				}

                // The confiner caches its bounding shape, so the cache must be invalidated for the
                // new path to be used.
                confiner.InvalidatePathCache();
			}
		}

    }

	public void UpdateCameraZoom (bool deselecting)
    {
    }

}
