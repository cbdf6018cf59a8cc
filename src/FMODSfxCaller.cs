/*
 * Plays UI sounds for one element: a highlight sound on selection through ISelectHandler, and
 * click and value-change sounds through public methods meant for UI events. Each plays only when
 * UIManager has a current window whose PerformedSetup returns true, and only if its event
 * reference is assigned.
 */
using UnityEngine;
using FMODUnity;
using UnityEngine.EventSystems;

public class FMODSfxCaller : MonoBehaviour, ISelectHandler
{
    [SerializeField] EventReference OnHighlightSFX;
    [SerializeField] EventReference OnSelectSFX;
    [SerializeField] EventReference OnValueChangedSFX;

    public void OnClickSFX()
    {
        if(UIManager.Instance.CurrentWindow != null && UIManager.Instance.CurrentWindow.PerformedSetup())
        {
            // Unassigned references are skipped rather than handed to FMOD.
            if (!OnSelectSFX.IsNull) RuntimeManager.PlayOneShot(OnSelectSFX);
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        Debug.Log("selecting " + (UIManager.Instance.CurrentWindow != null && UIManager.Instance.CurrentWindow.PerformedSetup()));
        if(UIManager.Instance.CurrentWindow != null && UIManager.Instance.CurrentWindow.PerformedSetup())
        {
            if(!OnHighlightSFX.IsNull) RuntimeManager.PlayOneShot(OnHighlightSFX);
        }
    }

    public void CallOnValueChangeSFX()
    {
        if(UIManager.Instance.CurrentWindow != null && UIManager.Instance.CurrentWindow.PerformedSetup())
        {
            if(!OnValueChangedSFX.IsNull) RuntimeManager.PlayOneShot(OnValueChangedSFX);
        }
    }
}
