/*
 * Crouches the player with this zone's idle and walk clips while a Player-tagged collider is
 * inside the trigger, and passes null clips on exit.
 */
using UnityEngine;

public class HidingZone : MonoBehaviour
{
    [SerializeField] private AnimationClip playerCrouchedIdle;
    [SerializeField] private AnimationClip playerCrouchedWalk;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
            PlayerController.Instance.Crouch(playerCrouchedIdle, playerCrouchedWalk);
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
            PlayerController.Instance.Crouch(null, null);
    }
}
