/*
 * On each conversation line, deactivates this object when the speaker is not the DialogueActor
 * found on it or a parent.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;

public class HideWhenOtherTalks : MonoBehaviour
{
    void OnConversationLine(Subtitle subtitle)
    {

        Transform myActorTransform = GetComponentInParent<DialogueActor>().transform;

        if (subtitle.speakerInfo.transform != myActorTransform)
        {
            gameObject.SetActive(false);
        }



    }
}
