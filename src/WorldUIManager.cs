/*
 * Singleton that queues short alert messages and shows them one at a time as animated windows.
 * Error alerts go to a separate queue that is always drained before the normal one. Each window
 * plays a paused DOTween sequence that starts only when CanDisplayAlerts allows it. On completion
 * the window is destroyed and the next alert is shown, which chains the queues. Turning
 * AllowAlerts back on resumes the chain and raises OnActivatedAlerts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

public class WorldUIManager : MonoBehaviour
{
    public delegate void ActivatedAlerts();
    /// <summary>
    /// Raised only when AllowAlerts is set to true.
    /// </summary>
    public static event ActivatedAlerts OnActivatedAlerts;

    private static WorldUIManager instance;

    public static WorldUIManager Instance => instance;

    [Header("Prefab World UI")]
    [SerializeField] private AlertWindow alertWindowPrefab;

    [Header("Unique World UI")]
    [SerializeField] private ItemSelector itemSelector;
    [SerializeField] private Transform progressBar;

    public ItemSelector ItemSelector => itemSelector;
    public Transform ProgressBar => progressBar;

    /// <summary>
    /// Static, so pending alerts are held by the type rather than by any one manager object.
    /// </summary>
    private static Queue<Alert> alertsToDisplay = new Queue<Alert>();
    private static Queue<Alert> priorityAlerts = new Queue<Alert>(); // Higher priority alerts are put here

    private Sequence showingAlertSequence;
    private bool startedAlertAnimation;

    private bool allowAlerts = true;

    public bool AllowAlerts
    {
        get => allowAlerts;

        set
        {
            allowAlerts = value;
            if (allowAlerts)
            {
                ShowNextAlert();
                OnActivatedAlerts?.Invoke();
            }
        }
    }

    protected void Awake()
    {
        // A second manager destroys its own GameObject, keeping the first.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
    }

    public void AddAlertToShow(string message, Sprite image = null, Alert.AlertType type = Alert.AlertType.NEUTRAL, Sprite background = null, bool withSound = true)
    {
        var alert = new Alert(message, image, withSound, type, background);
        if (type == Alert.AlertType.ERROR)
        {
            // An error is dropped only if its message equals the error at the front of the
            // priority queue, not any queued one.
            if (priorityAlerts.TryPeek(out var a) && a.message == message) return;
            priorityAlerts.Enqueue(alert);
        }
        else alertsToDisplay.Enqueue(alert);

        // startedAlertAnimation is true while a sequence waits paused, so new alerts only queue up
        // then and are shown later through the OnComplete chain.
        if (allowAlerts && !startedAlertAnimation && (showingAlertSequence == null || !showingAlertSequence.IsActive() || !showingAlertSequence.IsPlaying()))
        {
            ShowNextAlert();
        }
    }

    private void ShowNextAlert()
    {
        if (priorityAlerts.Count == 0 && alertsToDisplay.Count == 0) return;

        var currentAlert = priorityAlerts.Count > 0 ? priorityAlerts.Dequeue() : alertsToDisplay.Dequeue();

        var instance = Instantiate(alertWindowPrefab, transform);
        instance.Show(currentAlert);
        // The coroutine runs on GameManager, so its lifetime follows that object rather than this
        // one.
        GameManager.Instance.StartCoroutine(AnimateAlertWindow(instance));
    }

    private IEnumerator AnimateAlertWindow(AlertWindow w)
    {
        startedAlertAnimation = true;
        // Killing with complete set to true finishes the previous sequence, running its OnComplete
        // (destroy and show next) before the new one is built.
        showingAlertSequence?.Kill(true);
        showingAlertSequence = DOTween.Sequence();
        
        // Timeline: fade in over 0.5 s, then from 1 s rise 0.5 units and fade out over 0.9 s; the
        // item image fades from 1.4 s to 1.9 s, so the total is 1.9 s.
        float travelDuration = 1f;
        w.canvas.alpha = 0f;

        // Instant opacity to 1 real quick
        showingAlertSequence.Insert(0f, w.canvas.DOFade(1f, travelDuration / 2));

        // WAIT FOR HALF A SECOND

        // Y movement
        showingAlertSequence.Insert(travelDuration, w.transform.DOMoveY(w.transform.position.y + 0.5f, 0.9f));

        // Opacity to 0 for whole window
        showingAlertSequence.Insert(travelDuration, w.canvas.DOFade(0f, 0.9f));

        // Opacity to 0 for image + triangle
        showingAlertSequence.Insert(travelDuration + 0.4f, w.itemImage.DOFade(0f, 0.5f));

        // Destroy the object once animation is done
        showingAlertSequence.OnComplete(() =>
        {
            Destroy(w.gameObject);
            ShowNextAlert();
        });

        showingAlertSequence.Pause();

        while (!CanDisplayAlerts())
        {
            yield return new WaitForEndOfFrame();
        }

        showingAlertSequence.Play();
        startedAlertAnimation = false;
    }

    // To display alerts, the following must be true:
    // - The loading screen must be hidden

    private bool CanDisplayAlerts()
    {
        // A loader cover alpha of 0.2, for example, blocks display; 0.1 does not. When a pawn
        // exists, only its NORMAL state allows alerts.
        if (LoaderAnimator.Instance.CoverAlpha > 0.125f || CameraManager.Instance.BlackScreen) return false;
        if (PlayerPawn.Instance != null) return PlayerPawn.Instance.State == CharacterController2D.State.NORMAL;

        if (PlayerController.Instance != null)
        {
            // With a player controller, alerts show while a station UI or minigame is active, or
            // while the player is NORMAL or USING; with neither object present they wait.
            bool hasUIOpen = UIManager.Instance.CraftingUI.ActiveStationUI != null || PlayerController.Instance.MinigameController.CurrentMinigame != null || (PlayerController.Instance.MinigameController.hasSkippedCurrentMinigame);
            var playerState = PlayerController.Instance.CharacterState;
            return hasUIOpen || (playerState == CharacterController2D.State.NORMAL || playerState == CharacterController2D.State.USING);
        }

        return false;
    }

    private Sequence ErrorAnimationSequence(AlertWindow w)
    {
        // Fades the window out over 1 s after a 0.5 s delay, then destroys it, without calling
        // ShowNextAlert.
        Sequence alertSequence = DOTween.Sequence();
        alertSequence.Insert(0.5f, w.canvas.DOFade(0f, 1f)); // So the transition is not too quick
        alertSequence.OnComplete(() =>
        {
            Destroy(w.gameObject);
        });

        return alertSequence;
    }
}
