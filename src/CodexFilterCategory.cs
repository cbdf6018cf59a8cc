/*
 * Collapsible filter section whose header button toggles the filter grid, animating the section's
 * height and the arrow together in one unscaled-time DOTween sequence. While the sequence plays,
 * LateUpdate rebuilds the parent vertical layout each frame so that the sections below follow the
 * changing height. Enabling the section always starts it open, and disabling it kills any
 * animation and restores the full height.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using FMODUnity;
public class CodexFilterCategory : UnityEngine.MonoBehaviour, UnityEngine.EventSystems.ISelectHandler
{
    VerticalLayoutGroup verticalLayout ;
    GridLayoutGroup grid;
    [field:SerializeField]
    public Button Button{get; private set;}

    [SerializeField]
    RectTransform arrow;

    [SerializeField]
    float collapseDuration = .25f;
    bool revealed;

    [Space]
    [SerializeField]
    FMODUnity.EventReference OnHighlightSFX, OnSelectSFX;


    private void OnEnable() 
    {
        if(verticalLayout == null) verticalLayout = transform.parent.GetComponent<VerticalLayoutGroup>();
        if(Button == null) Button = GetComponentInChildren<Button>(true);
        if (grid == null) grid = GetComponentInChildren<GridLayoutGroup>(true);
        grid.gameObject.SetActive(true);
        revealed = true;
        arrow.localRotation = Quaternion.identity;

        Button.onClick.AddListener(RevealFilters);

        Button.GetComponentInChildren<TextMeshProUGUI>().text = DialogueManager.GetLocalizedText("Filter_Section_" + name.Replace(" ", "_"));

    }

    /// <summary>
    /// Zero means not yet measured; both sizes are measured on the first toggle and reused
    /// afterwards.
    /// </summary>
    float minimizedSize, maximizedSize;
    Sequence collapseSequence;
    private void LateUpdate()
    {
        if(collapseSequence != null && collapseSequence.IsPlaying())
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(verticalLayout.transform as RectTransform);
        }
    }

    private void OnDisable() 
    {
        revealed = true;
        
        collapseSequence?.Kill();
        Button.onClick.RemoveListener(RevealFilters);
        // Skipped before the first toggle, when no full height has been measured yet.
        if(maximizedSize != 0) (transform as RectTransform).sizeDelta = new Vector2(
            (transform as RectTransform).sizeDelta.x,
            maximizedSize);
    }

    public void RevealFilters()
    {
        revealed = !revealed;
        
        collapseSequence?.Kill();

        collapseSequence = DOTween.Sequence();

        if (!OnSelectSFX.IsNull) 
            RuntimeManager.PlayOneShot(OnSelectSFX);

        if(minimizedSize == 0) minimizedSize = (Button.transform as RectTransform).sizeDelta.y;
        // The full height is the header plus the grid plus this object's own layout spacing, e.g.
        // 40 + 200 + 10 = 250.
        if(maximizedSize == 0) maximizedSize = minimizedSize + (grid.transform as RectTransform).sizeDelta.y + transform.GetComponent<VerticalLayoutGroup>().spacing;
        
        RectTransform rect = transform as RectTransform;
        Vector2 endSize = new Vector2(rect.sizeDelta.x, revealed? maximizedSize : minimizedSize);

        
        // SetUpdate(true) makes the tweens run on unscaled time, so they still play when
        // Time.timeScale is zero.
        collapseSequence
            .Insert(0f, arrow.DOLocalRotate(new Vector3(0f,0f, revealed? 0 : 90 ), collapseDuration).SetUpdate(true))
            .Insert(0f, rect.DOSizeDelta(endSize, collapseDuration).SetUpdate(true));
        
        collapseSequence.SetUpdate(true);

        // The grid is shown at once when opening so that it is visible while it grows, but it is
        // hidden only after a collapse finishes; killing the sequence early skips that hide.
        if(revealed == true)
        {
            grid.gameObject.SetActive(true);
        }
        else{
            collapseSequence.OnComplete(()=>
            {
                grid.gameObject.SetActive(false);
            });
        }
    }

    public void OnSelect(BaseEventData eventData) 
    {
        if(!OnHighlightSFX.IsNull)
            RuntimeManager.PlayOneShot(OnHighlightSFX);
    }
}
