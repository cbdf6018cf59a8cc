using UnityEngine;

public class ConstructionSign : MonoBehaviour, IUsable
{
    public BuildingZone LinkedBuildingZone { get; private set; }

    public GameObject Interactable { get; private set; }

    void Start()
    {
        // Searches this object and its parents, so the sign takes the nearest BuildingZone above
        // it.
        LinkedBuildingZone = GetComponentInParent<BuildingZone>();
        // Requires an Interactable on this object or a child; without one, this line throws.
        Interactable = GetComponentInChildren<Interactable>().gameObject;
    }

    public bool IsInteractable()
    {
        return true;
    }
    
    public void OnInteract()
    {
        Debug.Log($"Deprecated - Should be removed");
    }

    public void OnConfirm(ItemObject withItem = null)
    {
    }

    public void OnCancel() { }
}
