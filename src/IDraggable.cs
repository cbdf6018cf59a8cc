/// <summary>
/// An object the player can hold and drag.
/// </summary>
public interface IDraggable
{
    void OnRelease();
}
