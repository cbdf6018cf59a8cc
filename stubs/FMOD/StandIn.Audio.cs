// Stand-in hook for FMOD: Reset drops global parameters, bus volumes, loaded banks and live event instances.
namespace UnityEngine
{
    public static partial class StandIn
    {
        static partial void ResetAudio()
        {
            FMOD.Studio.Instance.live.Clear();
            FMOD.Studio.Instance.globals.Clear();
            FMOD.Studio.Instance.buses.Clear();
            FMODUnity.RuntimeManager.banks.Clear();
        }
    }
}
