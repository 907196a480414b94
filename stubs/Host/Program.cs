using System.IO;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static void Main()
        {
            Loader.LoadPlugins(Path.Combine(System.AppContext.BaseDirectory, "BepInEx", "config"));
            World.Start();
            // A short play: SOD Motives looks up notes, a split disk and Deep Pockets are installed.
            for (int i = 0; i < 3; i++) SODMotives.Persistence.FindInteractable(CityData.Instance, 102);
            World.Install("Urbex Blueprints");
            World.Install("Deep Pockets");
            Frames.Step(100);
        }
    }
}
