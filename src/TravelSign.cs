/*
 * Offers travel to the world map through a confirm dialog. Every enabled sign sits in a static
 * list so AllowTravel can show or hide all their interactable children at once. Confirming marks
 * the sign as leaving, optionally moves the player's map tile, then loads the world map scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using FMODUnity;
using PixelCrushers.DialogueSystem;
using System;

/// <summary>
/// Travel signs managing the access to other scenes using the World Map
/// </summary>
public class TravelSign : AIUsable, IUsable
{
    public static List<TravelSign> travelSigns = new List<TravelSign>();

    public GameObject interactable;
    private bool leavingScene;

    [SerializeField] private bool overrideMapPosition;
    [SerializeField] private Vector3Int newMapPosition;
    [SerializeField] private bool resetCampOnExit;
    [Space]
    [SerializeField] private EventReference OnOpenSFX;
    [SerializeField] private EventReference OnCloseSFX;

    public Vector3Int LinkedMapPosition { get { return newMapPosition; } }
    public bool ResetCampOnExit
    {
        set { resetCampOnExit = value; }
    }

    protected override void OnEnable()
    {
        if (!travelSigns.Contains(this))
            travelSigns.Add(this);

        // Searches inactive children too, since AllowTravel may have hidden this child; the
        // leaving state resets on each enable.
        interactable = GetComponentInChildren<Interactable>(true).gameObject;
        leavingScene = false;

        base.OnEnable();
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        if (travelSigns.Contains(this))
            travelSigns.Remove(this);
    }

    public static void AllowTravel(bool boolean)
    {
        foreach (TravelSign sign in travelSigns)
            sign.interactable.SetActive(boolean);
    }

    public bool IsInteractable()
    {
        // Not interactable while a modal window exists and is active.
        return UIManager.Instance.ModalWindow == null || !UIManager.Instance.ModalWindow.gameObject.activeInHierarchy;
    }

    public void OnInteract()
    {
        // prevent user from spamming the button (including the scene load animation completion)
        if (leavingScene)
            return;

        string text = DialogueManager.GetLocalizedText("Travel_Sign_Text");

        // The modal pairs events and labels by index: confirm first, cancel second.
        UnityEvent confirm = new UnityEvent(),
            cancel = new UnityEvent();

        confirm.AddListener(delegate
        {
            // Set before loading so further interactions are ignored until the sign is enabled
            // again.
            leavingScene = true;

            // resetCampOnExit is passed along only when the tile is overridden.
            if(overrideMapPosition)
                MapCacheManipulation.ChangePlayerTile(newMapPosition, resetCampOnExit);

            SceneHandler.Load(SceneHandler.Scene.WorldMap.ToString());
        });

        cancel.AddListener(delegate
        {
            RuntimeManager.PlayOneShot(OnCloseSFX);
        });

        UnityEvent[] functions = new UnityEvent[]
        {
            confirm, cancel
        };

        string[] buttons = new string[]
        {
            DialogueManager.GetLocalizedText("Confirm_Text"), DialogueManager.GetLocalizedText("Cancel_Text")
        };

        RuntimeManager.PlayOneShot(OnOpenSFX);
        UIManager.Instance.ShowModalWindow(ModalWindow.Layout.Vertical, "", null, text, functions, buttons);
    }

    public void OnConfirm(ItemObject withItem = null) { }

    public void OnCancel() { }
}
