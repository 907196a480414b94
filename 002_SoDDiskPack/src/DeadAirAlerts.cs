using System.Collections.Generic;
using HarmonyLib;

namespace SoDDiskPack;

/// <summary>
/// Alerts at addresses and buildings are collected when they are raised. While the security reset
/// time is longer than the normal one, an alert that has run for the normal time is ended.
/// </summary>
[HarmonyPatch]
internal static class DeadAirAlerts
{
    private static readonly List<NewAddress> addresses = new();
    private static readonly List<NewBuilding> buildings = new();
    private static int logs;

    /// <summary>Notes an address whose alert has been raised.</summary>
    [HarmonyPatch(typeof(NewAddress), nameof(NewAddress.SetTargetMode))]
    [HarmonyPostfix]
    private static void Address(NewAddress __instance, NewBuilding.AlarmTargetMode newMode)
    {
        // Contains keeps each address once, however often its mode is set.
        try { if (newMode != NewBuilding.AlarmTargetMode.None && !addresses.Contains(__instance)) addresses.Add(__instance); }
        catch { }
    }

    /// <summary>Notes a building whose alert has been raised.</summary>
    [HarmonyPatch(typeof(NewBuilding), nameof(NewBuilding.SetTargetMode))]
    [HarmonyPostfix]
    private static void Building(NewBuilding __instance, NewBuilding.AlarmTargetMode newMode)
    {
        try { if (newMode != NewBuilding.AlarmTargetMode.None && !buildings.Contains(__instance)) buildings.Add(__instance); }
        catch { }
    }

    /// <summary>Runs after the citizens' world check.</summary>
    [HarmonyPatch(typeof(CitizenBehaviour), nameof(CitizenBehaviour.GameWorldCheck))]
    [HarmonyPostfix]
    private static void Check()
    {
        try
        {
            // With nothing collected, each world check returns at once.
            if (addresses.Count == 0 && buildings.Count == 0) return;
            var gc = GameplayControls.Instance;
            var sd = SessionData.Instance;
            // Without the normal reset time nothing is ended or dropped.
            if (gc == null || sd == null || Plugin.BaseSecurityReset == null) return;
            // Alerts are only ended here while the reset time is longer than the normal one;
            // ended or vanished alerts are dropped from the lists either way.
            bool longer = gc.securityResetTime > Plugin.BaseSecurityReset.Value + 0.001f;
            float now = sd.gameTime;

            // Walking backwards lets RemoveAt drop entries without skipping the next one.
            for (int i = addresses.Count - 1; i >= 0; i--)
            {
                var na = addresses[i];
                if (na == null || na.targetMode == NewBuilding.AlarmTargetMode.None) { addresses.RemoveAt(i); continue; }
                // Example: with a normal time of 2 and an alert set at game time 10.0, it ends at
                // the first check at or after 12.0, whatever the longer setting is.
                if (longer && now >= na.targetModeSetAt + Plugin.BaseSecurityReset.Value)
                {
                    // Setting None runs the Address postfix again, which adds nothing for None.
                    na.SetTargetMode(NewBuilding.AlarmTargetMode.None, false);
                    addresses.RemoveAt(i);
                    // The count is shared by every message in this class, so only the first twenty
                    // are logged in all.
                    if (logs++ < 20) Plugin.L.LogInfo($"[DEADAIR] alert at {na.name} ended on the normal timer ({Plugin.BaseSecurityReset.Value} h), not the disk's {gc.securityResetTime} h");
                }
            }
            for (int i = buildings.Count - 1; i >= 0; i--)
            {
                var b = buildings[i];
                if (b == null || b.targetMode == NewBuilding.AlarmTargetMode.None) { buildings.RemoveAt(i); continue; }
                if (longer && now >= b.targetModeSetAt + Plugin.BaseSecurityReset.Value)
                {
                    b.SetTargetMode(NewBuilding.AlarmTargetMode.None, false);
                    buildings.RemoveAt(i);
                    if (logs++ < 20) Plugin.L.LogInfo($"[DEADAIR] alert in building {b.name} ended on the normal timer ({Plugin.BaseSecurityReset.Value} h), not the disk's {gc.securityResetTime} h");
                }
            }
        }
        catch (System.Exception e) { if (logs++ < 20) Plugin.L.LogWarning("[DEADAIR] " + e.Message); }
    }
}
