/*
 * Loads the configured scene by its enum name, first storing the loading-from state unless it is
 * OTHER, in which case the previous value stays.
 */
using UnityEngine;

public class SceneChange : MonoBehaviour
{
    [SerializeField] private SceneHandler.LoadingFrom state;
    [SerializeField] private SceneHandler.Scene scene;

    public void ChangeScene()
    {
        if (state != SceneHandler.LoadingFrom.OTHER)
        {
            SceneHandler.loadingFrom = state;
        }

        SceneHandler.Load(scene.ToString());
    }
}
