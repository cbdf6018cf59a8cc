/*
 * Handles use of the alembic. Without at least one of the serialized ingredients item, it shows an
 * error alert. Otherwise it opens a two-button modal whose confirm action consumes one ingredient,
 * plays the explosion sound, switches the music, starts the cutscene and sets a quest node. The
 * IUsable confirm, cancel and interactability members add nothing, so every decision happens
 * inside OnInteract.
 */
using FMODUnity;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;

public class Alembic : MonoBehaviour, IUsable
{
    [SerializeField] private Item ingredients;
    [SerializeField] private PlayableDirector alembicCutscene;

    [Space]
    [SerializeField] private EventReference OnExplosionSFX = default;

    public void OnInteract()
    {
        // CheckInventoryForItem returns a count, and a count of zero means the modal is never
        // opened.
        if (GameManager.Instance.PlayerInventory.CheckInventoryForItem(ingredients) < 1)
        {
            string toShow = DialogueManager.GetLocalizedText("Missing_Item_Text").Replace("{TYPE}", DialogueManager.GetLocalizedText("DEFAULT_ITEM_Text"));
            WorldUIManager.Instance.AddAlertToShow(toShow, type: Alert.AlertType.ERROR);
            return;
        }
        UnityEvent toConfirm = new UnityEvent();
        toConfirm.AddListener(() =>
        {
            PlayerController.Instance.FaceDirection("RIGHT");
            GetComponentInChildren<Interactable>().gameObject.SetActive(false);
            GameManager.Instance.PlayerInventory.RemoveItemFromPlayerInventory(ingredients, 1, false);
            RuntimeManager.PlayOneShot(OnExplosionSFX);
            MusicAndAmbiancePlayer.Instance.SwitchEventMusic("Ritual");
            alembicCutscene.Play();
            QuestMachine.SetQuestNodeState("AlembicTest", "Test the Alembic", QuestNodeState.True);
        });
        // Events and names pair by index: index 0 is the confirm action, and index 1 is an empty
        // event under the cancel label.
        UnityEvent[] events = new UnityEvent[] { toConfirm, new UnityEvent() };
        string[] names = new string[] { DialogueManager.GetLocalizedText("Confirm_Text") , DialogueManager.GetLocalizedText("Cancel_Text") };
        string text = DialogueManager.GetLocalizedText("Turning_Point_Text");
        UIManager.Instance.ShowModalWindow(ModalWindow.Layout.Vertical, "", null, text, events, names);
    }

    public void OnConfirm(ItemObject withItem = null)
    {
    }

    public void OnCancel()
    {
    }

    public bool IsInteractable()
    {
        return true;
    }
}
