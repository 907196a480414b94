/*
 * Sets up the split-disk plug-in when BepInEx loads it. Three on/off settings are bound into the
 * plug-in's config file, and every Harmony patch class in the assembly is applied. MotivesCompat
 * then adds its own hooks through the same Harmony instance, and the number of patched methods is
 * logged.
 */
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;

namespace SoDVanillaSplit;

[BepInPlugin(GUID, "SoD Vanilla Split", "1.0.0")]
public class Plugin : BasePlugin
{
    public const string GUID = "alnotra.sod.vanillasplit";

    /// <summary>
    /// Shared by the whole plug-in, and Splits logs through it, so it stays null until Load has
    /// run.
    /// </summary>
    internal static ManualLogSource L;
    internal static ConfigEntry<bool> RemoveParents;
    internal static ConfigEntry<bool> MotivesFix;
    internal static ConfigEntry<bool> InstallPayout;

    public override void Load()
    {
        L = Log;
        RemoveParents = Config.Bind("General", "RemoveParents", true,
            "Takes the vanilla disks that are split into one disk per branch out of the loot, so only the split disks drop.");
        InstallPayout = Config.Bind("General", "InstallPayout", true,
            "Installing a money-per-discovery disk pays for what you found before it, once per game and kind.");
        MotivesFix = Config.Bind("Compat", "FastMotivesNoteLookup", true,
            "Answers the SOD Motives mod's note lookups from an index instead of a search of every object in the city.");

        var harmony = new Harmony(GUID);
        // The count logged below covers only methods patched under this GUID. That includes
        // whatever MotivesCompat.Hook patches through this same instance.
        harmony.PatchAll();
        MotivesCompat.Hook(harmony);
        L.LogInfo($"{GUID} loaded: settings in {Config.ConfigFilePath}, {harmony.GetPatchedMethods().Count()} methods patched");
    }
}
