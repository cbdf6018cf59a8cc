using UnityEngine;
using UnityEngine.Tilemaps;

public class LumberjackBridgeSceneManager : WTIHSceneManager
{
    [Space] 
    public Vector3Int pos; // World bridge piece with blocked pawn

    public TileBase repairedBridgeBase; // Repaired bridge tilebase

    [SerializeField] RepairableBridge[] bridgeParts;

    [SerializeField] private NPCAgent myrtle;
    [SerializeField] private NPCAgent willow;
    
    [SerializeField] private GameObject myrtleWaitPos;
    [SerializeField] private GameObject willowWaitPos;

    /// <summary>
    /// Sends Myrtle and Willow to their wait spots and swaps the tile at pos for the repaired
    /// bridge, opening the path.
    /// </summary>
    public void RepairBridge()
    {
        myrtle.WaitAtTarget(myrtleWaitPos);
        
        willow.enabled = true;
        willow.WaitAtTarget(willowWaitPos);

        // Willow's interactable may be null, so it is hidden only when present.
        if (willow.Interactable != null)
        {
            willow.Interactable.gameObject.SetActive(false);
        }
        // Change world bridge piece tile base to repaired bridge and create path for Bowie to go through
        MapCacheManipulation.ExternalTileTerraform(pos, repairedBridgeBase);
    }

    /// <summary>
    /// Unlike the other overrides, base.LoadSceneState is not called here.
    /// </summary>
    protected override void LoadSceneState()
    {
        //Reposition Myrtle in exit from Sorrow Valley
        myrtle.transform.position = new Vector3(CameraManager.GetCameraBounds()[0] - 1, myrtle.transform.position.y, myrtle.transform.position.z);

        //For testing
        if (testingScene)
        {
            foreach (RepairableBridge part in bridgeParts)
            {
                part.ReturnToBroken();
            }
        }
    }
}
