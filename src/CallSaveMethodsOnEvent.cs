/*
 * Ties a sibling Saver to the object's lifetime. On enable it applies that saver's stored data,
 * and on disable it records the saver's data back under the same key; each step can be switched
 * off.
 */
using PixelCrushers;
using UnityEngine;

public class CallSaveMethodsOnEvent : MonoBehaviour
{
    [SerializeField] private bool ApplyDataOnEnable = true;
    [SerializeField] private bool RecordDataOnDisable = true;

    private Saver saver;

    private void OnEnable()
    {
        // The saver is looked up once and cached, and without one both steps are skipped.
        if (saver == null) saver = GetComponent<Saver>();
        if (ApplyDataOnEnable && saver != null)  
        {
            saver.ApplyData(SaveSystem.currentSavedGameData.GetData(saver.key));
        }
    }

    private void OnDisable()
    {
        if (RecordDataOnDisable && saver != null)
        {
            SaveSystem.currentSavedGameData.SetData(saver.key, -1, saver.RecordData());
        }
        
    }
}
