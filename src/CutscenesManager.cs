using UnityEngine;
using UnityEngine.Playables;

//Description: Script entirely for adding in the OnPlayableDirectorEvents component to every Playable Director for HOWEVER MANY CUTSCENES. Attach to an empty GameObject in the scene to add this component to all PlayableDirectors in the same hierarchy.

public class CutscenesManager : MonoBehaviour
{
    /// <summary>
    /// Filled in Awake from the children, including inactive ones, so any value set in the
    /// Inspector is overwritten.
    /// </summary>
    [SerializeField] PlayableDirector[] playableDirectors;

    private void Awake()
    {
        playableDirectors = GetComponentsInChildren<PlayableDirector>(true);
        AddOnPlayableEvents();
    }

    private void AddOnPlayableEvents()
    {
        // Fallback search of active children only, used when the inactive-inclusive search found
        // nothing.
        if (playableDirectors == null || playableDirectors.Length == 0)
        {
            playableDirectors = GetComponentsInChildren<PlayableDirector>();
        }

        foreach (PlayableDirector pd in playableDirectors)
        {
            // Skips directors that already carry the component so a second pass never adds a
            // duplicate.
            if (pd.GetComponent<OnPlayableDirectorEvents>() == null)
            {
                pd.gameObject.AddComponent<OnPlayableDirectorEvents>();
            }

        }
    }
}
