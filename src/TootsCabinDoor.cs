/*
 * Door whose destination is rewritten on each interaction. While locked, meaning CabinLock is set
 * or SolvedTootsRiddle is false, it targets the cabin interior and camera and links to itself.
 * Once unlocked, it targets the outside and the building's entrance. UnblockTootsCabin and
 * CabinIsLocked are exposed to Lua only while the door is enabled.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class TootsCabinDoor : Door
{
    private BuildingLocation tootsCabinBuilding;

    public bool CabinLock { get; set; }

    public bool CabinIsLocked()
    {
        return this.CabinLock || !DialogueLua.GetVariable("SolvedTootsRiddle").asBool;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // CabinLock is rebuilt from the Dialogue System variable on every enable.
        CabinLock = !DialogueLua.GetVariable("SolvedTootsRiddle").asBool;
        Lua.RegisterFunction(
            nameof(UnblockTootsCabin),
            this,
            SymbolExtensions.GetMethodInfo(() => UnblockTootsCabin())
            );
        Lua.RegisterFunction(
            nameof(CabinIsLocked),
            this,
            SymbolExtensions.GetMethodInfo(() => CabinIsLocked())
            );
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        Lua.UnregisterFunction(nameof(UnblockTootsCabin));
        Lua.UnregisterFunction((nameof(CabinIsLocked)));
    }

    public void UnblockTootsCabin()
    {
        CabinLock = false;
        MapCacheManipulation.SlidePawnToPos("TootsCabin_Z2", new Vector3Int(11, 21, 2));
        Debug.Log("calling unblock");
    }

    public override void OnInteract()
    {
        if (tootsCabinBuilding == null)
        {
            tootsCabinBuilding = GetComponentInParent<BuildingLocation>();
        }

        if (CabinIsLocked())
        {
            // Removing before adding keeps a single subscription however often the door is used.
            OnUsedDoor -= this.UsedTootsDoor;
            OnUsedDoor += this.UsedTootsDoor;
        }
        targetLayer = CabinIsLocked() ? TargetLayer.Inside : TargetLayer.Outside;
        // Assumes the door sits under a BuildingLocation; tootsCabinBuilding is dereferenced in
        // both branches.
        targetRoom = CabinIsLocked() ? tootsCabinBuilding.insideEnvironment : null;
        linkedDoorway = CabinIsLocked() ? this : tootsCabinBuilding.entrance;
        linkedCamera = CabinIsLocked() ? tootsCabinBuilding.GetComponentInChildren<global::Cinemachine.CinemachineVirtualCamera>() : null;
        reverseSecondAnimation = CabinIsLocked();
        base.OnInteract();
    }

    private void UsedTootsDoor()
    {
        int lastLine = DialogueLua.GetVariable("LastTootsCabinLine").asInt;
        // Unsubscribes once the lock is gone or LastTootsCabinLine exceeds 3. Until then, every
        // passage through any doorway rebroadcasts OnUse.
        if (!CabinLock || lastLine > 3)
        {
            OnUsedDoor -= UsedTootsDoor;
            return;
        }

        this.transform.BroadcastMessage("OnUse", this.transform, SendMessageOptions.DontRequireReceiver);
    }

    private void OnUse(Transform t)
    {
    }
}
