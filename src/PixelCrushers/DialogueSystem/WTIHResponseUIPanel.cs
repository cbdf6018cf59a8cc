/*
 * Prepares the portraits and box position before the standard menu lays out its buttons. It shows
 * the current actor's portrait and, when the conversant is a different object, the conversant's
 * portrait as well. It then grows the speaker portrait with a DOTween tween and focuses the first
 * button. Original portrait X positions are captured on first use and serve as the base for
 * size-dependent offsets.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// Modified to inheret from StandardUIMenuPanel.
    /// </summary>
    public class WTIHResponseUIPanel : StandardUIMenuPanel
    {
        float blownUpScale = 1.2f;
        float animationTime = 0.25f;
        Image listenerImage;
        float originalSpeakerXPos;
        float originalListenerXPos;

        public override void ShowResponses(Subtitle subtitle, Response[] responses, Transform target)
        {
            if (listenerImage == null)
            {
                listenerImage = pcImage.transform.parent.Find("Listener").GetComponent<Image>();
            }

            // Zero means the position has not been captured yet. Capturing must happen before
            // SetPortraitRectSizes moves the portraits away from these positions.
            if(originalSpeakerXPos == 0f)
            {
                originalSpeakerXPos = pcImage.rectTransform.localPosition.x;
            }
            if (originalListenerXPos == 0f)
            {
                originalListenerXPos = listenerImage.rectTransform.localPosition.x;
            }

            // Raise options box if more than two options
            SetYPos(responses.Length > 2);

            bool showListener = DialogueManager.Instance.currentActor != DialogueManager.Instance.currentConversant;
            pcImage.sprite = DialogueManager.Instance.currentActor.GetComponent<DialogueActor>().spritePortrait;
            SetPortraitRectSizes(pcImage, true);
            listenerImage.gameObject.SetActive(showListener);

            if (showListener)
            {
                DialogueActor conersantDialogueActor = DialogueManager.Instance.currentConversant.GetComponent<DialogueActor>();
                listenerImage.sprite = conersantDialogueActor.spritePortrait;
                SetPortraitRectSizes(listenerImage, false);
            }

            pcImage.rectTransform.localScale = Vector3.one;
            // Resetting the scale to one makes the tween start from the same size each time,
            // ending at 1.2 after 0.25 seconds.
            pcImage.rectTransform.DOScale(blownUpScale, animationTime);

            base.ShowResponses(subtitle, responses, target);
            // Focus goes to the first button only after the base menu has shown the responses.
            EventSystem.current.SetSelectedGameObject(buttons[0].gameObject);
        }

        void SetYPos(bool bigBox)
        {
            // In WorldMap the box anchors bottom-centre at y 0 for more than two options and y
            // -100 otherwise. Every other scene anchors it top-centre at y 495.
            var play = SceneManager.GetActiveScene().name == "WorldMap";
            var BaseRect = transform.GetChild(0) as RectTransform;

            BaseRect.anchorMax = BaseRect.anchorMin = new Vector2(0.5f, play ? 0 : 1);
            var yPos = bigBox ? 0 : -100;
            BaseRect.localPosition = new Vector3(0, play ? yPos : 495, 0);
        }

        void SetPortraitRectSizes(Image image, bool isSpeaker)
        {
            image.SetNativeSize();
            // Widths above 48 scale by 4 and others by 5. For example, a 40x40 sprite becomes
            // 200x200 at its base X, while a 64x64 sprite becomes 256x256 and shifts 40 units
            // (speaker +40, listener -40).
            int resizeAmount = image.rectTransform.sizeDelta.x > 48 ? 4 : 5;
            image.rectTransform.sizeDelta = new Vector2(image.rectTransform.sizeDelta.x * resizeAmount, image.rectTransform.sizeDelta.y * resizeAmount);

            if(resizeAmount == 4)
            {
                image.rectTransform.localPosition = new Vector3(isSpeaker ? originalSpeakerXPos + 40 : originalListenerXPos - 40, 
                                                                                    image.rectTransform.localPosition.y, 
                                                                                    image.rectTransform.localPosition.z);
            }
            else
            {
                image.rectTransform.localPosition = new Vector3(isSpeaker ? originalSpeakerXPos : originalListenerXPos,
                                                                                    image.rectTransform.localPosition.y,
                                                                                    image.rectTransform.localPosition.z);
            }
        }
    }
}
