/*
 * Declares a 2D trigger handler with an empty body, so entering the trigger has no effect.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;

public class CheckInteractability : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D collision)
    {


    }

}
