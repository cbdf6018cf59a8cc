/*
 * Scene-scripted actions called from dialogue and scene events. While the component is enabled,
 * two of its methods are callable from Dialogue System Lua. The other public methods act on
 * characters found under charactersInScene by child name: they place Myrtle, activate Sam, and
 * move the dragon and record its save data. They also push a transform just past the camera edges,
 * trade an enchanted scythe for rewards, and forward music and sound calls.
 */
using PixelCrushers.DialogueSystem;
using System.Collections;
using System.Linq;
using UnityEngine;

public class ComplexSceneAction : MonoBehaviour
{
    [SerializeField] Transform charactersInScene;

    private void OnEnable()
    {
        // Registering in OnEnable and unregistering in OnDisable means the Lua names reach this
        // instance only while it is enabled; Lua calls "UpdateScythe", not the method's C# name.
        Lua.RegisterFunction("MyrtlePepTalk", this, SymbolExtensions.GetMethodInfo(() => MyrtlePepTalk()));
        Lua.RegisterFunction("UpdateScythe", this, SymbolExtensions.GetMethodInfo(() => UpdateScytheWithItem()));
    }

    private void OnDisable()
    {
        Lua.UnregisterFunction("MyrtlePepTalk");
        Lua.UnregisterFunction("UpdateScythe");
    }

    public void SetTransformPos(Transform t)
    {
        // Half the view width in world units, since orthographicSize is half the height; for
        // example, size 5 at 1920x1080 gives about 8.89.
        float maxCamDist = Camera.main.orthographicSize * Screen.width / Screen.height; //Calculation for how far the edges of the field go in the x axis
        float leftCamX = Camera.main.transform.position.x - maxCamDist;
        float rightCamX = Camera.main.transform.position.x + maxCamDist;
        float xPos = t.position.x;

        // Only a transform already outside the view moves, and it moves to one unit beyond the
        // nearer edge; with the camera at x 0 and half-width 8.89, x -12 becomes -9.89.
        if (xPos < leftCamX)
        {
            t.position = new Vector3(leftCamX - 1, t.position.y, t.position.z);
        }
        else if (xPos > rightCamX)
        {
            t.position = new Vector3(rightCamX + 1, t.position.y, t.position.z);
        }
    }

    public void MyrtlePepTalk()
    {
        // Myrtle appears 4 units to the side the player faces, and 0.1 higher.
        float offset = (PlayerController.Instance.Facing() == CharacterController2D.DirectionFacing.LEFT) ? -4f : 4f;
        // Passing true finds the agent even while it is inactive, which it must be able to do
        // because it is only activated afterwards.
        NPCAgent agent = charactersInScene.Find("MYRTLE").GetComponentInChildren<NPCAgent>(true);
        agent.transform.position = PlayerController.Instance.transform.position + new Vector3(offset, 0.1f, 0f);
        agent.gameObject.SetActive(true);
        agent.TalkToPlayer(1);
    }

    public void SamAggrosPlayer()
    {
        NPCAgent sam = charactersInScene.Find("SNEAKY SAM").GetComponentInChildren<NPCAgent>(true);
        sam.gameObject.SetActive(true);
        sam.TalkToPlayer(1);
        ReleaseAgentFromConversation(sam);
    }

    public void ReleaseAgentFromConversation(NPCAgent agent)
    {
        StartCoroutine(ReleaseAgentFromInitialBark(agent));
    }
    IEnumerator ReleaseAgentFromInitialBark(NPCAgent agent)
    {
        // This waits 0.1 seconds of scaled time after TalkToPlayer before the controller state is
        // set back to NORMAL.
        yield return new WaitForSeconds(0.1f);
        agent.NPCController.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
    }

    public void MoveDragon(Transform newPos)
    {
        // This searches inactive children too; if there is no object named "DRAGON", nothing
        // happens.
        NPCMovementController dragon = charactersInScene.GetComponentsInChildren<NPCMovementController>(true).FirstOrDefault(x => x.name == "DRAGON");
        if (dragon == null) return;
        dragon.transform.position = new Vector3(newPos.position.x, dragon.transform.position.y, dragon.transform.position.z);
        var dragonSaver = dragon.GetComponent<PixelCrushers.Saver>();
        // Only x changes, and the dragon's Saver record is written into the current saved game
        // data right away.
        PixelCrushers.SaveSystem.currentSavedGameData.SetData(dragonSaver.key, -1, dragonSaver.RecordData());
    }

    //Called from dialogue: Does not use value from dialogue text
    public void UpdateScytheWithItem()
    {
        // This takes the first enchanted item whose asset is named "Iron_Scythe"; if there is
        // none, there is no reward.
        ItemObject scythe = GameManager.Instance.PlayerInventory.ItemsInInventory.FirstOrDefault(x => x.enchanted && x.itemSO.name == "Iron_Scythe");

        if (scythe == null) return;

        GameManager.Instance.PlayerInventory.RemoveItemFromPlayerInventory(scythe);
        GameManager.Instance.PlayerInventory.ChangeCoinAmount(50, true);
        GameManager.Instance.PlayerInventory.AddItemToPlayerInventory("Resource_Wood_Enchanted", 10);        
    }

    public void StartEndingMusicExternal(bool good)
    {
        CreditsManager.StartEndingMusic(good);
    }

    public void ExternalPlaySFX(string path)
    {
        FMODUnity.RuntimeManager.PlayOneShot(path);
    }
}
