using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Logging;
using Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SoDMods.Tests
{
    /// <summary>Starts both plug-ins once, as the Host does, in a config folder of the run's own,
    /// and keeps the first game's start for the tests of what runs once per launch.</summary>
    public sealed class Game
    {
        public static readonly string ConfigDir = Path.Combine(Path.GetTempPath(), "sodmods-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly List<string> Log = new();
        public static readonly List<string> StartLog;
        public static readonly SyncDiskPreset FirstLockpicker;
        public static readonly List<MenuPreset> FirstMenus;
        public static readonly Toolbox FirstToolbox;

        static Game()
        {
            ManualLogSource.LineWritten += line => { lock (Log) Log.Add(line); };
            Directory.CreateDirectory(ConfigDir);
            File.WriteAllText(Path.Combine(ConfigDir, "alnotra.sod.diskpack.cfg"),
                "[VanillaDisks]\nDisableVanillaDisks = Lockpicker, Nothing\nRemoveVanillaDisks = Lockpicker\n[TailoredCoat]\nEnabled = False\n");
            Loader.LoadPlugins(ConfigDir);
            World.Build();
            FirstToolbox = Toolbox.Instance;
            FirstLockpicker = FirstToolbox.allSyncDisks.First(d => d.name == "Lockpicker");
            FirstMenus = UnityEngine.Resources.FindObjectsOfTypeAll<MenuPreset>().ToList();
            Toolbox.Instance.Start();
            InteriorCreator.Instance.StartLoading();
            StartLog = Log.ToList();
        }

        /// <summary>A new city, started as the game starts one; the log is cleared.</summary>
        public static void NewCity()
        {
            World.Start();
            Log.Clear();
        }

        public static SyncDiskPreset Disk(string name) => Toolbox.Instance.allSyncDisks.FirstOrDefault(d => d.name == name);
        public static bool Logged(string part) => Log.Any(l => l.Contains(part));
        public static void Frames(int n) => UnityEngine.Frames.Step(n);
    }
}
