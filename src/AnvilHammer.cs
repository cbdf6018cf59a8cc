/*
 * Relays hammer strikes to the anvil minigame found among its parents and pulses controller rumble
 * for half a second on each hit.
 */
using UnityEngine;

public class AnvilHammer : MonoBehaviour
{
    private AnvilMinigame minigame;

    private void Start()
    {
        minigame = GetComponentInParent<AnvilMinigame>();
    }

    public void RegisterMetalHit()
    {
        if(minigame == null) { return; }

        minigame.RegisterMetalHit();
        Rumbler.StartRumble(1f, 2f);
        Invoke(nameof(StopRumbler), 0.5f);
    }

    private void StopRumbler()
    {
        Rumbler.StopRumble();
    }
}
