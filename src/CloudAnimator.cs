/*
 * Cycles a child SpriteRenderer through animationSprites in a loop, showing each frame for 0.15
 * seconds. There is an extra 0.07 second pause each time the cycle returns to the first sprite.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CloudAnimator : MonoBehaviour
{
    [SerializeField] Sprite[] animationSprites;

    SpriteRenderer cloud;

    Coroutine animatorCoroutine;
    int index = 0;

    void Start()
    {
        cloud = GetComponentInChildren<SpriteRenderer>();
        animatorCoroutine = StartCoroutine(NextSprite());
    }

    private void OnDestroy()
    {
        StopCoroutine(animatorCoroutine);
    }

    IEnumerator NextSprite()
    {
        while (true)
        {
            if (index == 0)
            {
                yield return new WaitForSeconds(0.07f);
            }
            cloud.sprite = animationSprites[index];
            // Wraps back to zero. With three sprites the order is 0, 1, 2, 0, and so on.
            index = (index + 1) % animationSprites.Length;
            yield return new WaitForSeconds(0.15f);
        }
    }
}
