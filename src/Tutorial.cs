/*
 * A tutorial asset. Its subtitle and tips are localized texts looked up by the asset name plus a
 * fixed suffix, and it holds two input action references with the binding indexes to use.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;

using UnityEngine.InputSystem;

[CreateAssetMenu(fileName = "New Tutorial", menuName = "Tutorial")]
public class Tutorial : CodexElement
{
    public string subtitle => DialogueManager.GetLocalizedText(name + "_Modal_Subtitle");

    public string tips => DialogueManager.GetLocalizedText(name + "_Tips");

    public InputActionReference primaryInput;
    public int[] primaryInputIndexes = new int[1] { 0 };
    [Space]
    public InputActionReference secondaryInput;
    public int[] secondaryInputIndexes;

}
