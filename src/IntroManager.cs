/*
 * One second after being enabled, broadcasts OnUse to this object and its children, then reacts to
 * input. A hold shows a circle animation while held, hides it on cancel and starts the game when
 * completed. A press starts the game only once the final object is active in the hierarchy.
 * Starting marks the load as a new game and loads the player village scene.
 */
using UnityEngine;

//Description: Introduces first level of game

public class IntroManager : MonoBehaviour
{
    [SerializeField] GameObject circleAnimation;
    [SerializeField] GameObject finalObject;

    void OnEnable() 
    {
        Invoke("StartIntro", 1f);
    }

    void StartIntro()
    {
        gameObject.BroadcastMessage("OnUse", transform, SendMessageOptions.DontRequireReceiver);
    }

    // Triggers when a hold-button input is made
    public void OnHold(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        if (context.started)
        {
            circleAnimation.SetActive(true);
        }
        else if (context.performed)
        {
            StartGameFromTutorial();
        }
        else if (context.canceled)
        {
            circleAnimation.SetActive(false);
        }
    }

    public void OnPress(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        if (context.performed && finalObject.activeInHierarchy)
        {
            StartGameFromTutorial();
        }
    }

    public void StartGameFromTutorial()
    {
        SceneHandler.loadingFrom = SceneHandler.LoadingFrom.NEWGAME;
        SceneHandler.Load(SceneHandler.Scene.PlayerVillage.ToString());
    }
}
