/*
 * A singleton that holds the loading animator. In Start the first instance claims Instance and any
 * later duplicate destroys its own GameObject. The survivor caches its Animator and makes the
 * cover opaque.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;

public class LoaderAnimator : MonoBehaviour
{
    public static LoaderAnimator Instance
    {
        get
        {
            return instance;
        }
    }

    private static LoaderAnimator instance;
    public Animator animator;

    [SerializeField] private Image coverImage;
    [SerializeField] private CanvasGroup coverCanvas;

    public float CoverAlpha => coverCanvas.alpha;

    void Start()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        else
        {
            instance = this;
        }

        animator = GetComponentInChildren<Animator>();
        // The cover copies CameraManager's black image color, with alpha forced to 1.
        coverImage.color = new Color(CameraManager.Instance.BlackImage.color.r, CameraManager.Instance.BlackImage.color.g, CameraManager.Instance.BlackImage.color.b, 1f); ;
    }
}
