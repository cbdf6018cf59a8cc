/*
 * For each line, the panel fills in a missing listener and turns the two characters toward each
 * other. It also positions the box by scene and shows the speaker and listener portraits, with
 * size-based scaling and a pop animation when the speaker changes. A speaker's name is shown only
 * for the player or for NPCs already met or revealed; anyone else appears as ???. SetContent
 * records the non-player participant's name and portrait. Close then adds that NPC to the met list
 * and the daily recap if they had not been met before.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


namespace PixelCrushers.DialogueSystem
{
    public class WTIHSubtitleUIPanel : StandardUISubtitlePanel
    {
        protected Image listenerImage;

        float blownUpScale = 1.2f;
        float blowMaxTime = 0.2f;
        float settleDownTime = 0.1f;
        float originalSpeakerXPos;
        float originalListenerXPos;
        protected Sequence portraitAnimation;
        Sprite lastNPCTalkedTo;
        string savedName;

        public override void ShowSubtitle(Subtitle subtitle)
        {
            // A listener id of 0 or less means no listener was set. The listener becomes whichever
            // of actor and conversant is not the speaker.
            if (subtitle.listenerInfo.id <= 0)
            {
                var actor = DialogueManager.Instance.conversationModel.ActorInfo;
                var conversant = DialogueManager.Instance.conversationModel.ConversantInfo;

                subtitle.listenerInfo = actor == subtitle.speakerInfo ? conversant : actor;
            }

            SetYPos();

            if (listenerImage == null)
            {
                // Requires a sibling of the portrait named Listener that has an Image.
                listenerImage = portraitImage.transform.parent.Find("Listener").GetComponent<Image>();
            }

            // Setting whether to rotate npc on conversation
            var speakingCharacter = subtitle.speakerInfo.transform.GetComponent<CharacterController2D>();
            var listeningCharacter = subtitle.listenerInfo.transform.GetComponent<CharacterController2D>();
        

            // Facing is set only for two distinct characters on the same sorting layer.
            if (speakingCharacter != null
                && listeningCharacter != null
                && speakingCharacter != listeningCharacter
                && speakingCharacter.SpriteRenderer.sortingLayerID == listeningCharacter.SpriteRenderer.sortingLayerID)
            {
                // If the listener's X is lower, the speaker turns LEFT and the listener RIGHT. At
                // equal X both flags are false, so both turn RIGHT.
                SetFacing(speakingCharacter, subtitle.speakerInfo.isPlayer, listeningCharacter.transform.position.x < speakingCharacter.transform.position.x);
                SetFacing(listeningCharacter, subtitle.listenerInfo.isPlayer, listeningCharacter.transform.position.x > speakingCharacter.transform.position.x);
            }

            base.ShowSubtitle(subtitle);
            // Gives the continue button event-system focus, if one exists, after the base panel
            // has shown the line.
            if (continueButton != null) { EventSystem.current.SetSelectedGameObject(continueButton.gameObject); }
        }

        /// <summary>
        /// Players always turn. A non-player character turns only if it is an NPCMovementController
        /// that allows conversation rotation and whose DelayedRotation is false. A busy or sleeping
        /// NPC turns through the FacePlayerWithIdle coroutine, started on itself.
        /// </summary>
        public static void SetFacing(CharacterController2D character, bool isPlayer, bool conversantToTheLeft)
        {
            if (isPlayer)
            {
                character.FaceDirection(conversantToTheLeft ? "LEFT" : "RIGHT");
                return;
            }

            var npc = character as NPCMovementController;
            if (npc == null || npc.DelayedRotation || !npc.allowRotationForConversation) { return; }

            string direction = conversantToTheLeft ? "LEFT" : "RIGHT";
            if (npc.PerformingAction || npc.Sleeping)
            {
                npc.StartCoroutine(NPCMovementController.FacePlayerWithIdle(npc, direction));
            }
            else if (!npc.DelayedRotation) npc.FaceDirection(direction);
        }

        public override void Close()
        {
            // Uses savedName and lastNPCTalkedTo from the last SetContent. The met list is a
            // semicolon-separated string of lowercased names, so a first meeting appends a value
            // such as "guard;".
            base.Close();
            // Can't get this any earlier beacuse we need to know if player or NPC talked first.
            if (lastNPCTalkedTo != null)
            {
                if (!GameManager.Instance.BlacksmithKnowledge.MetNPC(savedName))
                {
                    GameManager.Instance.BlacksmithKnowledge.NPCsMet += savedName + ";";
                    DailyRecap.AddRecapEntry(RecapCategory.RecapType.Characters, lastNPCTalkedTo);
                }
            }
        }

        /// <summary>
        /// position the subtitle box correctly for overworld and in game
        /// </summary>
        void SetYPos()
        {
            // WorldMap anchors the box bottom-centre at y -90; every other scene anchors it
            // top-centre at y 495.
            var play = SceneManager.GetActiveScene().name == "WorldMap";
            var BaseRect = transform.GetChild(0) as RectTransform;

            BaseRect.anchorMax = BaseRect.anchorMin = new Vector2(0.5f, play ? 0 : 1);
            BaseRect.localPosition = new Vector3(0, play ? -90 : 495, 0);
        }

        public override void SetContent(Subtitle subtitle)
        {
            Sprite speakerSprite = subtitle.speakerInfo.portrait;
            Sprite listenerSprite = subtitle.listenerInfo.portrait;
            // Compared before portraitImage.sprite is replaced below, so the flag tells whether
            // the speaker's portrait changed since the previous line.
            bool newSpeaker = (this.portraitImage.sprite != speakerSprite);


            // Zero means not yet captured. Capturing must come before SetPortraitRectSizes shifts
            // the portraits.
            if (originalSpeakerXPos == 0f)
            {
                originalSpeakerXPos = portraitImage.rectTransform.localPosition.x;
            }
            if (originalListenerXPos == 0f)
            {
                originalListenerXPos = listenerImage.rectTransform.localPosition.x;
            }

            base.SetContent(subtitle);

            // Handle player name
            if (subtitle.speakerInfo.isPlayer)
            {
                // The player's name comes from the Lua variable PlayerName, or Player when it is
                // empty.
                portraitName.text = DialogueLua.GetVariable("PlayerName").asString;
                if(portraitName.text == "") { portraitName.text = "Player"; }
            }

            //Psuedo Hide name temp, the main reason is how hard it is to see if its off 
            if (portraitName != null)
            {
                // The non-player side's lowercased database name is the key for met checks. So
                // when the player speaks, the listener's name and portrait are the ones recorded.
                savedName = (subtitle.speakerInfo.isPlayer ? subtitle.listenerInfo : subtitle.speakerInfo).nameInDatabase.ToLower();
                lastNPCTalkedTo = subtitle.speakerInfo.isPlayer ? subtitle.listenerInfo.portrait : subtitle.speakerInfo.portrait;
                // Unmet NPCs without a reveal override show as ???. Other NPC names are
                // title-cased, and the player's name is kept as is.
                portraitName.text = (
                    subtitle.speakerInfo.isPlayer 
                    || GameManager.Instance.BlacksmithKnowledge.MetNPC(savedName) 
                    || GameManager.Instance.BlacksmithKnowledge.OverrideNPCReveal(savedName)) ? 
                    CapitalizeCharacterName(portraitName.text, subtitle.speakerInfo.isPlayer) : "???";
            }

            portraitImage.sprite = speakerSprite;
            listenerImage.sprite = listenerSprite;
            // The listener portrait is hidden when both sides have the same sprite.
            listenerImage.gameObject.SetActive(speakerSprite != listenerSprite);

            if (newSpeaker)
            {
                AnimatePortraits(portraitImage.rectTransform);
            }
            SetPortraitRectSizes(portraitImage, true);
            if (listenerImage)
            {
                SetPortraitRectSizes(listenerImage, false);
            }
        }

        void SetPortraitRectSizes(Image image, bool isSpeaker)
        {

            image.SetNativeSize();
            // The size is the native size clamped to 80 per axis, then multiplied by 4 when the
            // raw width is above 48 and by 5 otherwise. For example, 40x40 becomes 200x200 at its
            // base X. A 100x60 sprite clamps to 80x60, becomes 320x240 and shifts 50 units
            // (speaker +50, listener -50).
            int resizeAmount = image.rectTransform.sizeDelta.x > 48 ? 4 : 5;
            var clampedSize = new Vector2(Mathf.Clamp(image.rectTransform.sizeDelta.x, 0, 80), Mathf.Clamp(image.rectTransform.sizeDelta.y, 0, 80));
            image.rectTransform.sizeDelta = new Vector2(clampedSize.x * resizeAmount, clampedSize.y * resizeAmount);

            if (resizeAmount == 4)
            {
                image.rectTransform.localPosition = new Vector3(isSpeaker ? originalSpeakerXPos + 50 : originalListenerXPos - 50,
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

        /// <summary>
        /// Needs a non-null rect despite the null default. It shrinks to 0.8, grows to 1.4 over 0.2
        /// s, then settles to 1.2 over 0.1 s. Any running sequence is killed first, so quick
        /// speaker changes do not stack tweens.
        /// </summary>
        protected virtual void AnimatePortraits(RectTransform rectToAnimate = null)
        {
            rectToAnimate.localScale = new Vector3(0.8f, 0.8f, 0.8f);
            portraitAnimation?.Kill();

            portraitAnimation = DOTween.Sequence();
            portraitAnimation.Append(rectToAnimate.DOScale(blownUpScale + 0.2f, blowMaxTime));
            portraitAnimation.Append(rectToAnimate.DOScale(blownUpScale, settleDownTime));
        }

        /// <summary>
        /// Returns player names unchanged. Any other name is lowercased, and its first character
        /// and each character after a space are uppercased, so "IRON guard" becomes "Iron Guard";
        /// an empty string comes back empty.
        /// </summary>
        public static string CapitalizeCharacterName(string s, bool isPlayerName = false)
        {
            if (isPlayerName) { return s; }
            // if not player flip to lower case and capital firstLetter as well as any letter after space 
            var toLowerAndToChars = s.ToLower().ToCharArray(); // for speed;

            for (int i = 0; i < toLowerAndToChars.Length; i++)
            {
                if (i == 0)
                {
                    toLowerAndToChars[i] = char.ToUpper(toLowerAndToChars[0]);
                }
                else if (toLowerAndToChars[i] == ' ' && i + 1 < toLowerAndToChars.Length)
                {
                    toLowerAndToChars[i + 1] = char.ToUpper(toLowerAndToChars[i + 1]);
                }
            }
            return new string(toLowerAndToChars);
        }
    }
}
