/*
 * Runs once after Toolbox.Start to apply two configured lists of sync disk preset names. First,
 * each matching preset in Toolbox.allSyncDisks is flagged disabled. Then each preset matching the
 * second list is taken out of that list and out of every MenuPreset's syncDisks. Both lists come
 * from plugin config as comma-separated names and are compared exactly, case included, with the
 * preset's name. A static flag keeps a later Start call from repeating either pass.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;
using BepInEx.Logging;
using Object = UnityEngine.Object;

namespace SoDDiskPack
{
    [HarmonyPatch(typeof(Toolbox), "Start")]
    public static class DisablePatch
    {
        /// <summary>
        /// Set on the first postfix so both passes apply at most once per process, even if
        /// Toolbox.Start runs again.
        /// </summary>
        static bool done;

        /// <summary>
        /// Splits on commas, trims each piece and drops empty ones; for example "A, B,,C " gives A,
        /// B and C, and null or blank input gives an empty list.
        /// </summary>
        static List<string> ParseNames(string raw)
        {
            var names = new List<string>();
            if (string.IsNullOrWhiteSpace(raw)) return names;
            foreach (var piece in raw.Split(','))
            {
                var n = piece.Trim();
                if (n.Length > 0) names.Add(n);
            }
            return names;
        }

        static void Postfix()
        {
            if (done) return;
            done = true;
            // Disable runs before remove, so a name in both lists is flagged on the preset before
            // the preset is taken out of the lists.
            DoDisable();
            DoRemove();
        }

        static void DoDisable()
        {
            var wanted = ParseNames(Plugin.DisableList.Value);
            if (wanted.Count == 0) { Plugin.L.LogInfo("=== DisableVanillaDisks empty, nothing flagged ==="); return; }
            int hit = 0;
            // Each preset is compared with every name without stopping, so a name listed twice
            // counts twice in hit.
            foreach (SyncDiskPreset p in Toolbox.Instance.allSyncDisks)
            {
                foreach (var n in wanted)
                {
                    if (p.name == n)
                    {
                        p.disabled = true;
                        hit++;
                        Plugin.L.LogInfo("=== DISABLED vanilla preset: " + p.name + " ===");
                    }
                }
            }
            Plugin.L.LogInfo("=== disable pass complete, " + hit + " of " + wanted.Count + " names matched ===");
        }

        // Takes the listed disks out of Toolbox.allSyncDisks and out of every MenuPreset's
        // syncDisks list.
        static void DoRemove()
        {
            var wanted = ParseNames(Plugin.RemoveList.Value);
            if (wanted.Count == 0) { Plugin.L.LogInfo("=== RemoveVanillaDisks empty, nothing removed ==="); return; }

            int fromToolbox = 0;
            Toolbox toolbox = Toolbox.Instance;
            if (toolbox != null && toolbox.allSyncDisks != null)
            {
                // Walks from the end so RemoveAt(i) only shifts entries already visited; walking
                // forward would skip the entry after each removal.
                for (int i = toolbox.allSyncDisks.Count - 1; i >= 0; i--)
                {
                    SyncDiskPreset p = toolbox.allSyncDisks[i];
                    if (p == null) continue;
                    foreach (var n in wanted)
                    {
                        if (p.name == n)
                        {
                            toolbox.allSyncDisks.RemoveAt(i);
                            fromToolbox++;
                            Plugin.L.LogInfo("=== REMOVED from Toolbox.allSyncDisks: " + n + " ===");
                            // Stops after the first matching name because index i now holds a
                            // different entry or none, so a duplicate name must not remove a
                            // second time.
                            break;
                        }
                    }
                }
            }
            else Plugin.L.LogWarning("=== Toolbox.allSyncDisks null, toolbox removal skipped ===");

            // Every MenuPreset, not just the assigned one.
            int fromMenuPresets = 0;
            // Counts every preset whose list was scanned, whether or not anything was removed from
            // it.
            int menuPresetsTouched = 0;
            // FindObjectsOfTypeAll also returns loaded assets and inactive objects, not only those
            // in the active scene.
            Il2CppArrayBase<MenuPreset> menuPresets = Resources.FindObjectsOfTypeAll<MenuPreset>();
            if (menuPresets != null)
            {
                foreach (MenuPreset mp in menuPresets)
                {
                    if (mp == null || mp.syncDisks == null) continue;
                    menuPresetsTouched++;
                    for (int i = mp.syncDisks.Count - 1; i >= 0; i--)
                    {
                        SyncDiskPreset p = mp.syncDisks[i];
                        if (p == null) continue;
                        foreach (var n in wanted)
                        {
                            if (p.name == n)
                            {
                                mp.syncDisks.RemoveAt(i);
                                fromMenuPresets++;
                                break;
                            }
                        }
                    }
                }
            }
            Plugin.L.LogInfo("=== remove pass complete: " + fromToolbox + " from Toolbox, " +
                fromMenuPresets + " across " + menuPresetsTouched + " menu presets ===");
        }
    }
}
