/*
 * Puts the player into bed on use: it blocks movement, starts the sleeping animation, and aligns
 * the player with the bed's position and sorting order. It then shows a modal offering sleep until
 * morning (time 8), until night (time 20), or cancel. Choosing a time starts a sleep coroutine
 * that fades to black, waits two seconds, advances the day count, sets the time of day, sends a
 * Started Sleeping message and opens the daily recap.
 */
using PixelCrushers.DialogueSystem;
using System.Collections;
using System.Collections.Generic;
using PixelCrushers;
using UnityEngine;
using UnityEngine.Events;

public class Bed : AIUsable, IUsable
{
    private Coroutine sleepCoroutine;

    public virtual bool IsInteractable()
    {
        // Outside the editor, a non-empty luaCondition decides availability. It is evaluated on
        // each call unless checkLuaAtSceneStart is set, in which case this returns false. In the
        // editor the bed is always usable.
        if (!Application.isEditor && !string.IsNullOrEmpty(luaCondition))
        {
            if (!checkLuaAtSceneStart)
                return Lua.Run("return (" + luaCondition + ")").asBool;
            else
                return false;
        }
        else
            return true;
    }

    public virtual void OnInteract()
    {
        StartBedInteraction();
    }

    protected void StartBedInteraction()
    {
        PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.BLOCKED);
        PlayerController.Instance.Animator.SetBool("IsSleeping", true);
        AIUsable ai = GetComponent<AIUsable>();
        PlayerController.Instance.ObjectSprite.sortingOrder = ai.SpriteRenderer.sortingOrder + 1;
        PlayerController.Instance.transform.position = new Vector3(ai.Position.transform.position.x,
            PlayerController.Instance.transform.position.y, PlayerController.Instance.transform.position.z);
        if (PlayerController.Instance.transform.eulerAngles.y > 90)
            PlayerController.Instance.Rotate();
        ShowBedModal();
    }

    private void ShowBedModal()
    {
        UnityEvent toConfirm0 = new UnityEvent();
        UnityEvent toConfirm1 = new UnityEvent();
        UnityEvent toCancel = new UnityEvent();
        toConfirm0.AddListener(SleepTillMorning);
        toConfirm1.AddListener(SleepTillNight);
        toCancel.AddListener(() =>
        {
            PlayerController.Instance.Animator.SetBool("IsSleeping", false);
        });
        UnityEvent[] events = new UnityEvent[] { toConfirm0, toConfirm1, toCancel };
        string[] names = new string[] { DialogueManager.GetLocalizedText("Till_Morning_Text"), DialogueManager.GetLocalizedText("Till_Night_Text"), DialogueManager.GetLocalizedText("Cancel_Text") };
        string text = DialogueManager.GetLocalizedText("Going_To_Bed_Text");
        UIManager.Instance.ShowModalWindow(ModalWindow.Layout.Vertical, "", null, text, events, names);
    }

    public void SleepTillMorning()
    {
        Sleep(8);
    }

    public void SleepTillNight()
    {
        Sleep(20);
    }

    private void Sleep(float newTime)
    {
        // Stopping a running sleep first keeps two coroutines from both advancing the day.
        if (sleepCoroutine != null)
            StopCoroutine(sleepCoroutine);
        sleepCoroutine = StartCoroutine(SleepCoroutine(newTime));
        UIManager.Instance.ModalWindow.CloseUI();
    }

    private IEnumerator SleepCoroutine(float newTime)
    {
        GameManager.Instance.InputHandler.DeactivateInput();
        PlayerController.Instance.Animator.SetTrigger("StartSleep");
        CameraManager.Instance.FadeBlack(true, 2);
        // The day and time change only after a two-second wait that matches the fade duration
        // passed above, with input turned off meanwhile.
        yield return new WaitForSeconds(2);
        GameManager.Instance.IncreaseDaysCount();
        TimeManager.Instance.SetTimeOfDay(newTime);
        MessageSystem.SendMessage(GameManager.Instance, "Started Sleeping", "PLAYER");
        GameManager.Instance.InputHandler.ActivateInput();
        UIManager.Instance.DailyRecap.OpenUI();
    }

    #region Voice
    /// <summary>
    /// Clears IsSleeping as the modal's cancel event does, and also closes the modal window.
    /// </summary>
    public void OnCancel()
    {
        PlayerController.Instance.Animator.SetBool("IsSleeping", false);
        UIManager.Instance.ModalWindow.CloseUI();
    }

    public void OnConfirm(ItemObject withItem = null)
    {
    }
    #endregion
}
