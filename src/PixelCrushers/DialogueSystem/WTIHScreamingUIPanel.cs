/*
 * Replaces the grow animation with endless shaking. Each SetContent kills the previous shakes,
 * sets the speaker portrait to scale 1.3 (and the listener portrait too if it is active), and
 * starts looping anchor-position shakes. OnDisable kills these along with the inherited portrait
 * sequence.
 */
using DG.Tweening;
using UnityEngine;


namespace PixelCrushers.DialogueSystem
{
    public class WTIHScreamingUIPanel : WTIHSubtitleUIPanel
    {
        Tween speakerShake;
        Tween listenerShake;
        public override void SetContent(Subtitle subtitle)
        {
            base.SetContent(subtitle);
            // For a new speaker the base may already have run this override; calling it again
            // restarts the shakes on every line.
            AnimatePortraits();
        }

        // You can kill this Tween at any time with Tween.Kill()
        protected override void AnimatePortraits(RectTransform rectToAnimate = null)
        {
            speakerShake?.Kill();
            listenerShake?.Kill();

            portraitImage.rectTransform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
  
            // A loop count of -1 repeats forever, so these tweens end only through Kill.
            speakerShake = portraitImage.rectTransform.DOShakeAnchorPos(1f, 5, 20, 360, false, false).SetLoops(-1, LoopType.Restart);
            if (listenerImage.gameObject.activeInHierarchy)
            {
                listenerImage.rectTransform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                listenerShake = listenerImage.rectTransform.DOShakeAnchorPos(1f, 5, 20, 360, false, false).SetLoops(-1, LoopType.Restart);
            }
        }
       
        protected override void OnDisable()
        {
            base.OnDisable();
            portraitAnimation?.Kill();
            speakerShake?.Kill();
            listenerShake?.Kill();
        }
    }
}
