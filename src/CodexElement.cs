/*
 * Codex entry asset holding a discovered flag and artwork, with its name and description localized
 * from keys built from the asset name, such as name + "_Name".
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;

public class CodexElement : ScriptableObject
{
    [SerializeField]
    protected bool discovered;

    public virtual bool Discovered 
    {
        get{return discovered;}
        set{discovered = value;}
    }

    public string objectName => DialogueManager.GetLocalizedText(name + "_Name");
    public string description => DialogueManager.GetLocalizedText(name + "_Description");

    public Sprite artwork;
}
