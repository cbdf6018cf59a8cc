/*
 * Filter toggle that labels itself from a localized key and finds the codex manager above it. When
 * the user changes it, it asks that manager to rebuild its list with this filter.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using FMODUnity;
using PixelCrushers.DialogueSystem;

public class CodexFilter : UnityEngine.MonoBehaviour, UnityEngine.EventSystems.ISelectHandler
{
    Toggle toggle;
    public Toggle Toggle => toggle == null? toggle = GetComponent<Toggle>() : toggle;

    CodexManager codex;
    ItemsCodexManager itemsCodex;
    TextMeshProUGUI text;
    WTIHScroll scroll;
    ScrollRect scrollRect;


    [SerializeField]
    FMODUnity.EventReference OnHighlightSFX, OnSelectSFX;

    private void Awake()
    {
        if(toggle==null) toggle = GetComponent<Toggle>();

        if(codex==null) codex = GetComponentInParent<CodexManager>();
        if(itemsCodex==null) itemsCodex = GetComponentInParent<ItemsCodexManager>();

        if(text==null) text = GetComponentInChildren<TextMeshProUGUI>(true);
        
        scrollRect = GetComponentInParent<ScrollRect>();

        if(scroll==null) scroll = GetComponent<WTIHScroll>();
    }

    private void OnEnable() 
    {
        // Spaces in the object name become underscores, so an object named "Heavy Armor" reads the
        // key "Filter_Heavy_Armor".
        text.text = DialogueManager.GetLocalizedText("Filter_" + name.Replace(" ", "_"));
        
        // Uses the positions of the second and third children of the scroll view's parent, so the
        // hierarchy must keep them in those slots.
        scroll.SetScrollToMe(1f, scrollRect, new Vector3[]{scrollRect.transform.parent.GetChild(1).position, scrollRect.transform.parent.GetChild(2).position});
    }
    
    public void UpdateFilters(bool on)
    {
        // Ignores value changes unless this toggle is the selected object, so toggles switched by
        // code play no sound and update no list; a manager whose init is false is skipped too.
        if((codex==null && itemsCodex==null) || EventSystem.current.currentSelectedGameObject != gameObject) return;

        if(!OnSelectSFX.IsNull)
            RuntimeManager.PlayOneShot(OnSelectSFX);

        if(codex != null && codex.init) 
        {
            codex.UpdateList(this);
        }

        if(itemsCodex != null && itemsCodex.init)
        {
            itemsCodex.UpdateList(this);
        }
    }

    public void OnSelect(BaseEventData eventData) 
    {
        if(!OnHighlightSFX.IsNull)
            RuntimeManager.PlayOneShot(OnHighlightSFX);
    }
}
