using UnityEngine;

/// <summary>
/// Used to play music set in music manager.
/// </summary>
public class PlayMusicAndAmbiancePlayer : StateMachineBehaviour
{
    [SerializeField] private bool startOnEnter;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Music not needed in dragon scenes, or in dungeons if the sorting layer is "Inside" as it is used when going in or out of buildings
        var sceneName = SceneHandler.GetCurrentScene().name;
        // Scene names containing "Dragon" are skipped, as are "Dungeon" scenes while the player is
        // on the "Inside" sorting layer.
        if (sceneName.Contains("Dragon") || (sceneName.Contains("Dungeon") && PlayerController.Instance.SpriteRenderer.sortingLayerName == "Inside"))
        {
            return;
        }
        
        // startOnEnter is passed through unchanged.
        MusicAndAmbiancePlayer.Instance.PlayMusicAndAmbiance(startOnEnter);
    }
}
