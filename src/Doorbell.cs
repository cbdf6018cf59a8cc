using PixelCrushers.DialogueSystem;
using UnityEngine;

/// <summary> 
/// This script toggles the bouncing animation of the doorbell 
/// and turns the idle bark on the gameobject on while the doorbell is knocking
/// </summary>
public class Doorbell : MonoBehaviour
{
    /// <summary>
    /// Doorbell whose bounce animation and idle bark are switched on and off together by DoorKnock.
    /// </summary>
    [SerializeField] Animator animator;
    [SerializeField] BarkOnIdle bark;
    public void DoorKnock(bool isKnocking)
    {
        animator.SetBool("IsBouncing", isKnocking);
        bark.enabled = isKnocking;
    }
}
