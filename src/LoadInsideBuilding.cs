/*
 * On scene start, plays an entrance timeline chosen by how the scene was reached. A loaded game
 * plays the default entrance and sets the player's map tile. A pass-out moves the player through
 * the related door to the modified entrance, plays it, sets the tile and plays an optional sound.
 * Any other route only plays the default entrance.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.Playables;

public class LoadInsideBuilding : MonoBehaviour
{
    [Header("For Testing Only")]
    [SerializeField] private bool testDifferentLoad;
    [SerializeField] SceneHandler.LoadingFrom loadingScene;

    [Header("Loading Modifier")]
    [SerializeField] private DoorwayPoint relatedEntranceDoor;
    [SerializeField] private PlayableDirector defaultEntrance;
    [SerializeField] private PlayableDirector modifiedEntrance;

    [SerializeField] private Vector3Int playerTilePos;
    [SerializeField] private bool resetCamp;

    [Space]
    [SerializeField] private EventReference sfxToPlayOnSpecialStart;

    // Start is called before the first frame update
    void Start()
    {
        // Outside the editor the test flag is always cleared, so the override of the loading route
        // only takes effect in the editor.
        if (!Application.isEditor) testDifferentLoad = false;

        ModifyLoadingPoint();
    }

    private void OnDestroy()
    {
        if (!Application.isEditor) PixelCrushers.SaveSystem.saveDataApplied -= ModifyLoadingPoint;
    }

    private void ModifyLoadingPoint()
    {
        if (testDifferentLoad) SceneHandler.loadingFrom = loadingScene;

        switch (SceneHandler.loadingFrom)
        {
            case SceneHandler.LoadingFrom.LOADGAME:
                defaultEntrance.Play();
                MapCacheManipulation.ChangePlayerTile(playerTilePos, resetCamp);
                break;

            case SceneHandler.LoadingFrom.PASSOUT:
                // The player is moved into the door's room before being placed at the modified
                // entrance's position.
                relatedEntranceDoor.ChangeRoom(PlayerController.Instance.ObjectSprite, 100);
                PlayerController.Instance.transform.position = modifiedEntrance.transform.position;
                modifiedEntrance.Play();
                MapCacheManipulation.ChangePlayerTile(playerTilePos, resetCamp);

                if (!sfxToPlayOnSpecialStart.IsNull) RuntimeManager.PlayOneShot(sfxToPlayOnSpecialStart);
                break;

            default:
                defaultEntrance.Play();
                break;
        }
    }
}
