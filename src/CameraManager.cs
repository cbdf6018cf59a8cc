/*
 * Controls which virtual camera is live by setting priorities, and fades a full-screen UI image to
 * black, to clear or in a colour flash. It also slides cinematic letterbox bars in and out and
 * tweens the active camera to a point. Each running DOTween sequence is kept in a field, so a new
 * call can kill the previous one before starting its own. The fade is also exposed to Dialogue
 * System Lua as "FadeScreen".
 */
using Cinemachine;
using DG.Tweening;
using FMODUnity;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using System.Linq.Expressions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Playables;

public class CameraManager : MonoBehaviour
{
    public static CameraManager Instance { get; private set; }
    public CinemachineBrain CinemachineBrain { get; private set; }

    public static float CameraZoom = 1;
    [SerializeField] private CinemachineVirtualCamera[] camerasInScene;
    [SerializeField] private Animator levelLoader;

    public CinemachineVirtualCamera MainSceneCamera { get; set; }

    public GameObject SavingFeedback;

    public bool BlackScreen { get; set; }
    public Image BlackImage => UIManager.Instance.cameraFadeImage;
    private RectTransform topBarImage => UIManager.Instance.topBarImage;
    private RectTransform bottomBarImage => UIManager.Instance.bottomBarImage;

    /// <summary>
    /// Each field holds the currently running sequence of its kind, so overlapping calls replace
    /// the running sequence instead of stacking.
    /// </summary>
    private Sequence fadingScreen, togglingBars, cameraMovementSequence, savingAnimation;
    public ICinemachineCamera LastCameraUsed { get; private set; }

    public static bool CutsceneDelayedFade = false;

    private void Awake()
    {
        // Whichever instance runs Awake last becomes the shared instance.
        Instance = this;
        CinemachineBrain = Camera.main.GetComponent<CinemachineBrain>();
    }

    private void Start()
    {
        // This replaces the serialized list with every virtual camera present at Start, so cameras
        // created later are not reset by LookAtCamera.
        camerasInScene = FindObjectsOfType<CinemachineVirtualCamera>();
        // The lambda only selects the MethodInfo of FadeBlack, and Lua supplies the real
        // arguments. So the Lua name "FadeScreen" maps to FadeBlack, not to the C# FadeScreen
        // method.
        Lua.RegisterFunction("FadeScreen", this, SymbolExtensions.GetMethodInfo(() => FadeBlack(false, 0, false)));
    }

    private void OnDisable()
    {
        Lua.UnregisterFunction("FadeScreen");
    }

    /// <summary> 
    /// Sets all cameras priority to 0, then set's JUST the passed camera's priority to 100
    /// </summary>
    /// <param name="cameraToUse">  What camera we'd like to transition to </param>
    public void LookAtCamera(ICinemachineCamera cameraToUse)
    {
        // This is read before any priorities change, so it records the camera that was live before
        // the switch.
        LastCameraUsed = CinemachineBrain.ActiveVirtualCamera;

        foreach (CinemachineVirtualCamera cam in camerasInScene)
            cam.Priority = 0;
        cameraToUse.Priority = 100;
    }

    /// <summary>
    /// Fades the screen to black, or back to clear.
    /// </summary>
    /// <param name="fadeSpeed">The speed to fade screen to black. Defaults to 0.5.</param>
    public void FadeBlack(bool toBlack, float fadeSpeed = 0.5f, bool resetToBlack = false)
    {
        // This one-shot flag swallows exactly one fade request and clears itself, so the next call
        // fades normally.
        if (CutsceneDelayedFade)
        {
            CutsceneDelayedFade = false;
            return;

		}

		float finalAlpha = toBlack ? 1 : 0;

        if (fadingScreen != null)
            fadingScreen.Kill(true);

        fadingScreen = DOTween.Sequence();
        fadingScreen.Insert(0, BlackImage.DOFade(finalAlpha, fadeSpeed));
        fadingScreen.OnComplete(() =>
        {
            MessageSystem.SendMessage(this, "Faded Screen", toBlack ? "To Black" : "To White");
            // With resetToBlack the colour becomes pure black at the final alpha. Otherwise it
            // keeps the current tint, such as white set by ChangeFadeColor.
            BlackImage.color = resetToBlack ? new Color(0, 0, 0, finalAlpha) :new Color(BlackImage.color.r, BlackImage.color.g, BlackImage.color.b, finalAlpha);
            // This is true only after a fade to black, because fading to clear gives an alpha of
            // 0.
            BlackScreen = finalAlpha > 0.9f;
        });
    }

    public Sequence FlashScreen(Color color, float fadeAmount = 1f, float flashTime = .1f)
    {
        // This sequence is local and never stored, so FadeBlack will not kill it and only the
        // caller can control it through the returned value.
        Sequence fadingScreen = DOTween.Sequence();
        BlackImage.color = new Color(color.r, color.g, color.b, 0);
        fadingScreen.Insert(0, BlackImage.DOFade(fadeAmount, flashTime));
        // The fade-out starts when the fade-in ends, so a flash lasts twice flashTime, for example
        // 0.2 seconds with the default of 0.1.
        fadingScreen.Insert(flashTime, BlackImage.DOFade(0, flashTime));
        fadingScreen.OnComplete(() => {
            BlackImage.color = new Color(0, 0, 0, 0);
        });
        return fadingScreen;
    }

	public void ChangeFadeColor(string color)
	{
		// The comparison ignores case. Any value other than "white" gives transparent black.
		if (color.ToLower() == "white")
		{
			BlackImage.color = new Color(1, 1, 1, 0);
			return;
		}

		BlackImage.color = new Color(0, 0, 0, 0);
	}

    /// <summary>
    /// Fades to black when the screen is clear, otherwise fades back to clear.
    /// </summary>
    /// <param name="timeToFade">Time the fade takes.</param>
    public void FadeScreen(float timeToFade)
    {
        // An alpha above 0.9 counts as black, so the screen fades to clear; any lower alpha fades
        // to black.
        FadeBlack(!(BlackImage.color.a > 0.9f), timeToFade, false);
    }

    /// <summary>
    /// Slides the cinematic bars in or out, hiding the on-screen UI while they are shown.
    /// </summary>
    /// <param name="show">True when bars are added to screen, false when removed.</param>
    /// <param name="fadeSpeed">Time to animate the bar movement by.</param>
	public void ToggleCinematicBars(bool show, float fadeSpeed = 0.5f)
    {
		if (UIManager.Instance != null)
		{
            // The on-screen UI is toggled only when a player controller or pawn exists and is not
            // in a conversation.
            if ((PlayerController.Instance != null && PlayerController.Instance.CharacterState != CharacterController2D.State.CONVERSATION)
                || (PlayerPawn.Instance != null && PlayerPawn.Instance.State != CharacterController2D.State.CONVERSATION))
                UIManager.Instance.ToggleOnScreenUI(!show);
		}


		// An anchored y of 0 shows the bars and 120 moves them off screen. The bottom bar uses the
		// mirrored value, -120.
		int finalYPos = show ? 0 : 120;

        if (togglingBars != null)
            togglingBars.Kill();

        togglingBars = DOTween.Sequence();
        togglingBars.Insert(0, topBarImage.DOAnchorPosY(finalYPos, fadeSpeed));
        togglingBars.Insert(0, bottomBarImage.DOAnchorPosY(-finalYPos, fadeSpeed));
        togglingBars.OnComplete(() =>
        {
            topBarImage.anchoredPosition = new Vector3(0, finalYPos);
            bottomBarImage.anchoredPosition = new Vector3(0, -finalYPos);
        });
    }

    public void SimpleCinematicToggle(bool show)
    {
        ToggleCinematicBars(show, 0.5f);
    }

	public void SlowlyMoveActiveCameraToPosition(Vector2 destination, float timeToMove, float delay = 0)
    {
        if (cameraMovementSequence != null)
            cameraMovementSequence.Kill(true);

        ICinemachineCamera cinemachineCam = CinemachineBrain.ActiveVirtualCamera;
		CMManager cameraManager = cinemachineCam.VirtualCameraGameObject.GetComponent<CMManager>();

        // This keeps the camera's vertical offset from its follow target. For example, a camera at
        // y 3 following a target at y 1, sent to y 5, ends at y 7 with z unchanged.
        float distanceFromCamPosAndFollow = cameraManager.transform.position.y - cinemachineCam.Follow.position.y;
        Vector3 cameraDestination = new Vector3(destination.x, destination.y + distanceFromCamPosAndFollow, cameraManager.transform.position.z);
        Transform originalFollow = cinemachineCam.Follow;
        // Follow is cleared so that the camera body does not pull the camera back toward the
        // target during the tween.
        cinemachineCam.Follow = null;

        cameraMovementSequence = DOTween.Sequence();
        cameraMovementSequence.Insert(delay, cameraManager.transform.DOMove(cameraDestination, timeToMove));
        cameraMovementSequence.OnComplete(() => {
            // After the move, follow-player cameras re-acquire the player, and other cameras get
            // back the target they had before.
            if (cameraManager.followPlayer)
                cinemachineCam.Follow = PlayerController.Instance != null ? PlayerController.Instance.transform : PlayerPawn.Instance.transform;
            else
                cinemachineCam.Follow = originalFollow;
            cameraManager.transform.position = cameraDestination;
        });
    }

    public static float[] GetCameraBounds()
    {
        Camera cam = Camera.main;

        // The half-width is the orthographic half-height times the aspect ratio. For example, a
        // size of 5 at 1920x1080 gives 8.89, which returns [-8.89, 8.89] when the camera is at x =
        // 0.
        float rightBoundary = cam.orthographicSize * ((float)cam.scaledPixelWidth / cam.scaledPixelHeight);
        return new float[2] { cam.transform.position.x - rightBoundary, cam.transform.position.x + rightBoundary };
    }

    public void StopLevelLoader()
    {
        // This jumps the level loader animator to its "Crossfade_Skip" state.
        levelLoader.Play("Crossfade_Skip");
    }
}
