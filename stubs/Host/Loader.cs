// The example host: does the mod loader's part (load the plug-in assemblies, create each Plugin,
// call Load) and nothing more. Tests start the plug-ins through this same code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Unity.IL2CPP;

namespace Host
{
    public static class Loader
    {
        /// <summary>The mods in load order: SOD Motives, then the two plug-ins.</summary>
        public static readonly string[] Assemblies = { "SODMotives", "SoDVanillaSplit", "SoDDiskPack" };

        public static List<BasePlugin> LoadPlugins(string configPath)
        {
            Paths.ConfigPath = configPath;
            Directory.CreateDirectory(configPath);
            var plugins = new List<BasePlugin>();
            foreach (var name in Assemblies)
            {
                var assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, name + ".dll"));
                foreach (var type in assembly.GetTypes())
                {
                    if (type.IsAbstract || !typeof(BasePlugin).IsAssignableFrom(type) || type.GetCustomAttribute<BepInPlugin>() == null) continue;
                    var plugin = (BasePlugin)Activator.CreateInstance(type);
                    plugin.Load();
                    plugins.Add(plugin);
                }
            }
            return plugins;
        }
    }
}
