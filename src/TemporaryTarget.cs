/*
 * Tracks live TemporaryTarget components in a static dictionary that the first Start creates. Each
 * component is keyed to its x position at Start, truncated to an int.
 */
using System.Collections.Generic;
using UnityEngine;

public class TemporaryTarget : MonoBehaviour
{
    public static Dictionary<TemporaryTarget, int> TargetsActive;
    
    void Start()
    {
        if (TargetsActive == null)
            TargetsActive = new Dictionary<TemporaryTarget, int>();
        
        if (!TargetsActive.ContainsKey(this))
            TargetsActive.Add(this, (int)transform.position.x);
    }

    private void OnDestroy()
    {
        // The null check covers a destroy that happens before any Start has created the
        // dictionary.
        if (TargetsActive != null && TargetsActive.ContainsKey(this))
            TargetsActive.Remove(this);
    }
}
