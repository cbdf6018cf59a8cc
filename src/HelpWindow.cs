/*
 * Help popup that scales open and closed from its centre. After being enabled it waits five
 * LateUpdate calls before running its first-frame setup. That setup moves the UI selection onto
 * the close button, and the earlier selection is handed back when the window is disabled.
 */
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.EventSystems;

public class HelpWindow : SimpleUIWindow
{
    GameObject previouslySelected;
    [SerializeField]
    GameObject closeButton;

    protected override void CloseAnimation()
    {
        ScaleFromCenter(transform as RectTransform, false);
    }

    public override void FirstFrameSetup()
    {
        base.FirstFrameSetup();

        if (closeButton == null)
        {
            // When no close button is assigned, looks for a child named "Close Button" under the
            // window's first child.
            Transform but = transform.GetChild(0).Find("Close Button");
            if (but != null) closeButton = but.gameObject;
        }

        previouslySelected = EventSystem.current.currentSelectedGameObject;
        EventSystem.current.SetSelectedGameObject(closeButton);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        frameBufferBeforeSetup = 5;
        transform.SetAsLastSibling();
        transform.localScale = Vector3.one;
    }
    protected override void OnDisable()
    {
        EventSystem.current.SetSelectedGameObject(previouslySelected);
        base.OnDisable();
    }

    int frameBufferBeforeSetup;
    protected override void LateUpdate()
    {
        if (firstFrame)
        {
            if (frameBufferBeforeSetup > 0)
            {
                frameBufferBeforeSetup--;
                return;
            }

            FirstFrameSetup();
        }
    }
}
