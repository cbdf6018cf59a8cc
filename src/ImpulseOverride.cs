/*
 * Routes Cinemachine impulses through one static flag and drops them when screenshake is off.
 */
using Cinemachine;
using UnityEngine;

public static class ImpulseOverride
{
    public static bool allowImpulses = true;

    public static void GenerateImpulse(CinemachineImpulseSource impulse, float force = 1f)
    {
        if (!allowImpulses)
        {
            return;
        }

        impulse.GenerateImpulse(force);
    }
}
