/*
 * When a conversation ends, loads the scene chosen in the inspector, passing the enum value's name
 * to the scene handler.
 */
using UnityEngine;

public class LoadSceneAfterConversation : MonoBehaviour
{
    /// <summary>
    /// Event function for onConversationEnd
    /// </summary>
    [SerializeField]
    private SceneHandler.Scene sceneToLoad;
    public void OnConversationEnd(Transform actor)
    {
        SceneHandler.Load(sceneToLoad.ToString());
    }
}
