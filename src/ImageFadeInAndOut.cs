using System.Collections;
using UnityEngine;
using UnityEngine.UI;

//Description: Adds purely visual flair to the game in the form of fading in things on UI.

public class ImageFadeInAndOut : MonoBehaviour
{
    public Image img;

    /// <summary>
    /// Fades in from fully transparent over about one second each time the object is enabled.
    /// </summary>
    private void OnEnable()
    {
        img = GetComponent<Image>();
        StartCoroutine(FadeImage(false));
    }

    /// <summary>
    /// Starting a coroutine on a disabled object does not run it, so the fade-out here has no
    /// visible effect.
    /// </summary>
    private void OnDisable()
    {
        StartCoroutine(FadeImage(true));
    }

    /// <summary>
    /// Alpha steps by Time.deltaTime per frame, so at 60 fps the fade takes about 60 frames; the
    /// colour is always white, so any tint on the Image is replaced.
    /// </summary>
    IEnumerator FadeImage(bool fadeAway)
    {
        // fade from opaque to transparent 
        if (fadeAway)
        {
            // loop over 1 second backwards 
            for (float i = 1; i >= 0; i -= Time.deltaTime)
            {
                // set color with i as alpha 
                img.color = new Color(1, 1, 1, i);
                yield return null;
            }
        }
        // fade from transparent to opaque 
        else
        {
            // loop over 1 second 
            for (float i = 0; i <= 1; i += Time.deltaTime)
            {
                // set color with i as alpha 
                img.color = new Color(1, 1, 1, i);
                yield return null;
            }
        }
    }
}
