/// <summary>
/// An object the player can use: interact with it, cancel, or confirm an item chosen for it.
/// </summary>
public interface IUsable
{
    void OnInteract();
    void OnCancel();
    bool IsInteractable();
    void OnConfirm(ItemObject withItem = null);
}
