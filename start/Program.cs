// The host: launches the game as the engine does, building the first scene and running frames until it quits.
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : int.MaxValue;
        SceneBuilder.Boot();
        for (int i = 0; i < frames && !StandIn.QuitRequested; i++) StandIn.Frame();
        return 0;
    }
}
