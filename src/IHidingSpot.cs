using UnityEngine;

/// <summary>
/// An object that hides a world item, revealed when its animation ends.
/// </summary>
public interface IHidingSpot
{
    GameObject GetWorldItemHidden();
}
