/*
 * Journal list button bound to one quest. Assign fills the button and its track toggle from the
 * quest, and LateUpdate keeps the GameObject named after the quest ID. When focus lands on the
 * child Toggle, LateUpdate moves it back to the button one frame later. Selecting the button
 * repaints the selected quest in the journal and records it as the last selected quest.
 * LateUpdate, OnDeselect and OnDisable share a single pending selection coroutine; OnDeselect and
 * OnDisable cancel it.
 */
using FMODUnity;
using PixelCrushers.QuestMachine;
using System.Collections;
using System.Collections.Generic;
using PixelCrushers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class QuestButtonUI : UnityUIQuestNameButtonTemplate, ISelectHandler, IDeselectHandler
{
    private Toggle Toggle;
    protected Quest linkedQuest;
    public Quest Quest { get => linkedQuest; }
    private Coroutine selectionCoroutine;

    protected WTIHQuestJournalUI appearsIn;

    [SerializeField] private EventReference OnSelectSFX;

    public override void Awake()
    {
        base.Awake();

        // The first Toggle found in this object or its children; LateUpdate, OnDeselect and
        // ClickToggle all skip their toggle work when there is none.
        Toggle = GetComponentInChildren<Toggle>();
    }

    private void LateUpdate()
    {
        if(linkedQuest != null && name != linkedQuest.id.value)
        {
            name = linkedQuest.id.value;
        }

        // When the child Toggle takes EventSystem focus, selection moves to this button after one
        // frame; the null check keeps at most one pending coroutine.
        if(Toggle != null && EventSystem.current.currentSelectedGameObject == Toggle.gameObject && selectionCoroutine == null)
        {
            if (selectionCoroutine != null)
            {
                StopCoroutine(selectionCoroutine);
            }
            
            selectionCoroutine = StartCoroutine(SelectAfterWait());
        }
    }

    IEnumerator SelectAfterWait()
    {
        yield return null;

        EventSystem.current.SetSelectedGameObject(this.gameObject);

        selectionCoroutine = null;
    }

    public override void Assign(Quest quest,ToggleChangedDelegate trackToggleDelegate)
    {
        // A null quest leaves the button and its previous link unchanged.
        if (quest == null) return;
        linkedQuest = quest;

        buttonTemplate.Assign(quest.icon, 1,  StringField.GetStringValue(quest.title));
        bool isIncomplete = quest.GetState() == QuestState.Active && quest.isTrackable;
        trackToggleTemplate.Assign(isIncomplete, quest.showInTrackHUD, quest, trackToggleDelegate);
    }

    public void ClickToggle()
    {
        // Before flipping the toggle, clears tracking on the first tracked quest in the player's
        // journal, taken from PlayerController or else from PlayerPawn.
        Quest toRemove = (PlayerController.Instance == null?PlayerPawn.Instance.GetComponent<QuestJournal>():
            PlayerController.Instance.QuestJournal).questList.Find(quest  => quest.showInTrackHUD);
        if(toRemove != null)
        {
            toRemove.showInTrackHUD = false;
        }
        if(Toggle != null)
        {
            Toggle.isOn = !Toggle.isOn;
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        UIManager.Instance.QuestJournal.RepaintSelectedQuestOnly();
        WTIHQuestJournalUI.LastSelectedQuest = linkedQuest;
    }
    public void OnDeselect(BaseEventData eventData) 
    {
        if (!OnSelectSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(OnSelectSFX);
        }

        if (Toggle == null || EventSystem.current.currentSelectedGameObject != Toggle.gameObject)
        {
            return;
        }

        if (selectionCoroutine != null)
        {
            StopCoroutine(selectionCoroutine);
        }
        selectionCoroutine = null;

    }

    private void OnDisable()
    {
        if (selectionCoroutine != null)
        {
            StopCoroutine(selectionCoroutine);
        }
        selectionCoroutine = null;
    }
}
