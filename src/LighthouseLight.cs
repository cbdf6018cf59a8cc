/*
 * Keeps a lighthouse's sprite, spin animation and top light in step with two KeeperAssistant quest
 * nodes. It refreshes after save data is applied and on each quest state change message outside
 * loading. Once the gears are oiled it spins and stops listening for messages.
 */
using DG.Tweening;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;
using UnityEngine;
using Elendow.SpritedowAnimator;
using UnityEngine.Rendering.Universal;
using UnityEngine.UIElements;

public class LighthouseLight : MonoBehaviour, IMessageHandler
{
    [SerializeField]
    SpriteAnimator spriteAnimator;
    [SerializeField]
    SpriteAnimation spinningAnimation;
    [SerializeField]
    Sprite noLightSprite;
    [SerializeField]
    Sprite lightSprite;


    [SerializeField]
    Light2D topLight;
    Sequence lightingSequence;

    private void OnEnable()
    {
        SaveSystem.saveDataApplied += UpdateLightAnimation;
        MessageSystem.AddListener(this, "Quest State Changed", string.Empty);
    }

    private void OnDisable()
    {
        SaveSystem.saveDataApplied -= UpdateLightAnimation;
        MessageSystem.RemoveListener(this);
    }

    private void OnDestroy()
    {
        SaveSystem.saveDataApplied -= UpdateLightAnimation;
    }

    /// <summary>
    /// Changes values acording to quest state
    /// </summary>
    /// <param name="messageArgs"></param>
    public void OnMessage(MessageArgs messageArgs)
    {
        if (messageArgs.message == "Quest State Changed")
        {
            // Quest changes raised while a save is loading are skipped; the saveDataApplied
            // handler refreshes once afterwards instead.
            if (!QuestMachine.isLoadingGame)
            {
                UpdateLightAnimation();
            }
        }
    }

    /// <summary>
    /// Updates the lighting sprite and spinning animation
    /// Checks quest states only
    /// </summary>
    private void UpdateLightAnimation()
    {
        bool mailDelivered = QuestMachine.GetQuestNodeState("KeeperAssistant", "Deliver Light") == QuestNodeState.True;
        bool gearGreased = QuestMachine.GetQuestNodeState("KeeperAssistant", "Oil Gears") == QuestNodeState.True;

        // Oiled gears override the delivery state: the spinning animation replaces the static
        // sprite, and no further quest messages are handled.
        if (gearGreased)
        {
            spriteAnimator.Play(spinningAnimation);
            MessageSystem.RemoveListener(this);
            return;
        }
        spriteAnimator.SpriteRenderer.sprite = mailDelivered ? lightSprite : noLightSprite;

        //Lighting
        lightingSequence?.Kill();
        lightingSequence = DOTween.Sequence();

        // Fades from the current intensity to 1 once the light is delivered, else to 0, over one
        // second. The previous sequence is killed first, so two tweens never drive the value at
        // once.
        lightingSequence.Append(DOTween.To(() => topLight.intensity, x => topLight.intensity = x, mailDelivered ? 1f : 0f, 1f));
    }
}
