/*
 * Reveals the object's child steam objects one at a time, each time its sprite changes, starting
 * from the serialized child index. DeactivateSteam hides them all and stops further reveals.
 */
using UnityEngine;

public class AlembicDamaged : MonoBehaviour
{
    [SerializeField] private int startingIndex;
    private SpriteRenderer spriteRenderer;
    private Sprite lastSprite;
    private int nextChildToToggle;
    private bool stopSteam;

    private void OnEnable()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        foreach (Transform t in transform)
            t.gameObject.SetActive(false);
    }

    private void LateUpdate()
    {
        if (nextChildToToggle >= transform.childCount || stopSteam)
            return;
        // The first pass only records the current sprite, so the first visible change reveals
        // child startingIndex. For example, startingIndex 2 shows children 2, 3 and so on until
        // childCount is reached.
        if (lastSprite == null)
        {
            lastSprite = spriteRenderer.sprite;
            nextChildToToggle = startingIndex;
            stopSteam = false;
            return;
        }
        if (spriteRenderer.sprite != lastSprite)
        {
            lastSprite = spriteRenderer.sprite;
            transform.GetChild(nextChildToToggle).gameObject.SetActive(true);
            nextChildToToggle++;
        }
    }

    public void DeactivateSteam()
    {
        stopSteam = true;
        foreach (Transform t in transform)
            t.gameObject.SetActive(false);
    }
}
