/*
 * Flashes the screen white when the build-confirm effect spawns. When its sprite animation
 * finishes, it destroys itself and, if CloseOnDestroy is set, closes the current UI window half a
 * second later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIConfirmExplosion : MonoBehaviour
{
    [SerializeField]
    private Elendow.SpritedowAnimator.UIAnimator animator;
    public bool CloseOnDestroy = true;

    private void Awake()
    {
        CameraManager.Instance.FlashScreen(Color.white, 1f, 0.1f);
        animator.onFinish.AddListener(DestroyObject);
    }

    private void DestroyObject()
    {
        if (UIManager.Instance.CurrentWindow != null && CloseOnDestroy)
        {
            // The coroutine runs on UIManager because this object is destroyed right after, and a
            // coroutine started on it would stop with it.
            UIManager.Instance.StartCoroutine(CloseCurrentWindow());
        }
        Destroy(gameObject);
    }

    private IEnumerator CloseCurrentWindow()
    {
        yield return new WaitForSeconds(0.5f);
        // Checked again because the window may have closed during the delay.
        if (UIManager.Instance.CurrentWindow != null)
        {
            UIManager.Instance.CurrentWindow.CloseUI();
        }
    }
}
