/*
 * Changes the slot count that FirstPersonItemController.SetSlotSize receives, and removes or
 * disables sync disk presets once Toolbox.Start has run. The Prefix adds slots for the Deep
 * Pockets tier and the coat upgrades, capped by config and by BigInventory.Max. When the result
 * exceeds BigInventory.GameMax, it hands the full size to BigInventory.HoldAside and passes the
 * game only GameMax. Harmony carries the held list through __state to the Finalizer, which gives
 * it to BigInventory.Restore. The disable and remove passes parse comma-separated config names and
 * run once per launch.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;

namespace SoDDiskPack
{
    /// <summary>
    /// Adds inventory slots from the Deep Pockets tiers and the coat upgrades when
    /// the game sets the slot count. Sizes above 12 are handed to BigInventory,
    /// which holds the extra slots aside while the game builds its 12.
    /// </summary>
    [HarmonyPatch(typeof(FirstPersonItemController), nameof(FirstPersonItemController.SetSlotSize))]
    public static class InventoryPatch
    {
        /// <summary>
        /// Shared by Prefix and Finalizer, so together they log at most five warnings. The first
        /// five failures of either kind are logged, and later ones are silent.
        /// </summary>
        private static int sizeErrors;
        /// <summary>
        /// Starts at -1, so the first size Grow computes is logged unless that size is itself -1.
        /// </summary>
        private static int lastLogged = -1;

        /// <summary>
        /// Sums the first level entries of the comma-separated tier list. For "2,3,4" at level 2
        /// the result is 2+3 = 5. Entries that don't parse add nothing, a level of 0 or less gives
        /// 0, and a level past the list's end sums every entry.
        /// </summary>
        private static int TierSlots(int level)
        {
            int total = 0;
            // A null setting becomes one empty entry, which fails to parse and adds nothing.
            string[] tiers = (Plugin.DpTierSlots.Value ?? "").Split(',');
            for (int i = 0; i < level && i < tiers.Length; i++)
            {
                int slots;
                if (int.TryParse(tiers[i].Trim(), out slots)) total += slots;
            }
            return total;
        }

        /// <summary>
        /// Logs every upgrade whose preset has an inventory effect in a main, side or option slot,
        /// for diagnostics only. Any exception becomes a single info line.
        /// </summary>
        private static void LogInventoryDisks()
        {
            try
            {
                var controller = UpgradesController.Instance;
                if (controller?.upgrades == null) return;
                foreach (var upgrade in controller.upgrades)
                {
                    var preset = upgrade?.preset;
                    if (preset == null) continue;

                    var parts = new List<string>();
                    // Pairs each option effect with the value at the same index. Effects are
                    // matched when their name contains "nventory" in any case, and a missing value
                    // reads as 0.
                    void Opt(string tag, Il2CppSystem.Collections.Generic.List<SyncDiskPreset.UpgradeEffect> effects,
                        Il2CppSystem.Collections.Generic.List<float> values)
                    {
                        for (int i = 0; effects != null && i < effects.Count; i++)
                        {
                            if (effects[i].ToString().IndexOf("nventory", StringComparison.OrdinalIgnoreCase) < 0) continue;
                            float value = values != null && i < values.Count ? values[i] : 0f;
                            parts.Add(tag + " " + effects[i].ToString() + " " + value.ToString());
                        }
                    }

                    if (preset.mainEffect1 == SyncDiskPreset.Effect.increaseInventory)
                        parts.Add("main1 " + preset.mainEffect1Value.ToString());
                    if (preset.mainEffect2 == SyncDiskPreset.Effect.increaseInventory)
                        parts.Add("main2 " + preset.mainEffect2Value.ToString());
                    if (preset.mainEffect3 == SyncDiskPreset.Effect.increaseInventory)
                        parts.Add("main3 " + preset.mainEffect3Value.ToString());
                    if (preset.sideEffect == SyncDiskPreset.Effect.increaseInventory)
                        parts.Add("side " + preset.sideEffectValue.ToString());
                    Opt("opt1", preset.option1UpgradeEffects, preset.option1UpgradeValues);
                    Opt("opt2", preset.option2UpgradeEffects, preset.option2UpgradeValues);
                    Opt("opt3", preset.option3UpgradeEffects, preset.option3UpgradeValues);

                    if (parts.Count > 0)
                        Plugin.L.LogInfo("[SLOTS] disk " + preset.name + " state " + upgrade.state.ToString()
                            + " level " + upgrade.level.ToString() + ": " + string.Join(", ", parts));
                }
            }
            catch (Exception e)
            {
                Plugin.L.LogInfo("[SLOTS] disk list failed: " + e.Message);
            }
        }

        /// <summary>
        /// __state stays null unless Grow held slots aside. If Grow throws, the game's requested
        /// size is put back.
        /// </summary>
        private static void Prefix(FirstPersonItemController __instance, ref int newSize,
            out List<FirstPersonItemController.InventorySlot> __state)
        {
            // An out parameter must be assigned before Grow can throw.
            __state = null;
            int asked = newSize;
            try
            {
                Grow(__instance, ref newSize, ref __state);
            }
            catch (Exception e)
            {
                // Grow may already have changed newSize before throwing, for example if HoldAside
                // fails, so it is reset here. held was never assigned in that case, so __state
                // stays null.
                newSize = asked;
                if (sizeErrors++ < 5)
                    Plugin.L.LogWarning("[SLOTS] inventory size left as the game asked: " + e.Message);
            }
        }

        /// <summary>
        /// Worked example: asked 12, with a Deep Pockets tier giving 5, and a coat adding 2, gives
        /// extra 7. With a cap of min(MaxInventorySlots, BigInventory.Max) = 20, size is max(12,
        /// min(19, 20)) = 19.
        /// </summary>
        private static void Grow(FirstPersonItemController fpc, ref int newSize,
            ref List<FirstPersonItemController.InventorySlot> held)
        {
            int asked = newSize;
            int tier = Plugin.LevelOf("_Deep Pockets");
            int extra = TierSlots(tier);
            if (Plugin.LevelOf("_Tailored Coat") >= 1) extra += Plugin.CoatUpgradeSlots.Value;
            if (Plugin.LevelOf("_Smuggler's Lining") >= 1) extra += Plugin.LiningUpgradeSlots.Value;
            int cap = Math.Min(Plugin.MaxInventorySlots.Value, BigInventory.Max);
            // The outer Max keeps the size from ever dropping below the game's request, even when
            // the cap is lower.
            int size = Math.Max(asked, Math.Min(asked + extra, cap));

            // Logs only when the computed size changes, so repeated calls with the same result add
            // nothing to the log.
            if (size != lastLogged)
            {
                lastLogged = size;
                LogInventoryDisks();
                // Logged as -1 when there is no GameplayControls instance.
                int defaultSlots = GameplayControls.Instance?.defaultInventorySlots ?? -1;
                Plugin.L.LogInfo("[SLOTS] game asked " + asked.ToString() + ", Deep Pockets tier " + tier.ToString()
                    + ", upgrades add " + extra.ToString() + ", size " + size.ToString()
                    + " (default " + defaultSlots.ToString() + ")");
            }

            newSize = size;
            // HoldAside receives the full size, and the game then builds only GameMax slots. The
            // returned list travels to the Finalizer as __state.
            if (size > BigInventory.GameMax)
            {
                held = BigInventory.HoldAside(fpc, size);
                newSize = BigInventory.GameMax;
            }
        }

        /// <summary>
        /// A Harmony finalizer runs after SetSlotSize even when the original method throws. It
        /// passes __state as it is, which is null when nothing was held aside.
        /// </summary>
        private static void Finalizer(FirstPersonItemController __instance,
            List<FirstPersonItemController.InventorySlot> __state)
        {
            try
            {
                BigInventory.Restore(__instance, __state);
            }
            catch (Exception e)
            {
                if (sizeErrors++ < 5)
                    Plugin.L.LogWarning("[SLOTS] restoring held slots: " + e.Message);
            }
        }
    }

    /// <summary>
    /// After Toolbox.Start, flags the configured vanilla sync disk presets as
    /// disabled, and removes the configured ones from Toolbox.allSyncDisks and from
    /// every loaded MenuPreset's syncDisks list. Runs once per launch.
    /// </summary>
    [HarmonyPatch(typeof(Toolbox), nameof(Toolbox.Start))]
    public static class DisablePatch
    {
        /// <summary>
        /// Static, so a second Toolbox.Start does nothing. It is set before either pass runs, so a
        /// pass that throws is not retried.
        /// </summary>
        private static bool done;

        /// <summary>
        /// Splits on commas, trims each part and drops empty ones, so "a, ,b" gives [a, b].
        /// Duplicates are kept.
        /// </summary>
        private static List<string> ParseNames(string raw)
        {
            var list = new List<string>();
            if (string.IsNullOrWhiteSpace(raw)) return list;
            foreach (string part in raw.Split(','))
            {
                string name = part.Trim();
                if (name.Length > 0) list.Add(name);
            }
            return list;
        }

        private static void Postfix()
        {
            if (done) return;
            done = true;

            // Disabling runs first, so a name in both lists is flagged and then removed.
            DoDisable();
            DoRemove();
        }

        private static void DoDisable()
        {
            List<string> names = ParseNames(Plugin.DisableList.Value);
            if (names.Count == 0)
            {
                Plugin.L.LogInfo("=== DisableVanillaDisks empty, nothing flagged ===");
                return;
            }
            int flagged = 0;
            var all = Toolbox.Instance.allSyncDisks;
            // Each preset is checked against every name. A name listed twice, or presets sharing a
            // name, count more than once, so flagged can exceed names.Count.
            foreach (var preset in all)
            {
                foreach (string wanted in names)
                {
                    if (preset.name != wanted) continue;
                    preset.disabled = true;
                    flagged++;
                    Plugin.L.LogInfo($"=== DISABLED vanilla preset: {preset.name} ===");
                }
            }
            Plugin.L.LogInfo($"=== disable pass complete, {flagged} of {names.Count} names matched ===");
        }

        private static void DoRemove()
        {
            List<string> names = ParseNames(Plugin.RemoveList.Value);
            if (names.Count == 0)
            {
                Plugin.L.LogInfo("=== RemoveVanillaDisks empty, nothing removed ===");
                return;
            }

            int removed = 0;
            var toolbox = Toolbox.Instance;
            if (toolbox != null && toolbox.allSyncDisks != null)
            {
                // Walk backwards so RemoveAt doesn't skip the entry behind a removal.
                for (int i = toolbox.allSyncDisks.Count - 1; i >= 0; i--)
                {
                    // Null entries are skipped. The break after a match is needed because index i
                    // no longer refers to this preset.
                    var preset = toolbox.allSyncDisks[i];
                    if (preset == null) continue;
                    foreach (string wanted in names)
                    {
                        if (preset.name != wanted) continue;
                        toolbox.allSyncDisks.RemoveAt(i);
                        removed++;
                        Plugin.L.LogInfo($"=== REMOVED from Toolbox.allSyncDisks: {wanted} ===");
                        break;
                    }
                }
            }
            else
            {
                Plugin.L.LogWarning("=== Toolbox.allSyncDisks null, toolbox removal skipped ===");
            }

            // Also clear them from every loaded MenuPreset's syncDisks list.
            int menuPresetEntriesRemoved = 0;
            int menuPresetsTouched = 0;
            // FindObjectsOfTypeAll also returns loaded MenuPreset assets that are not in any
            // scene.
            var allMenuPresets = UnityEngine.Resources.FindObjectsOfTypeAll<MenuPreset>();
            if (allMenuPresets != null)
            {
                foreach (var menuPreset in allMenuPresets)
                {
                    if (menuPreset == null || menuPreset.syncDisks == null) continue;
                    // Counts every preset with a syncDisks list, whether or not anything was
                    // removed from it.
                    menuPresetsTouched++;
                    for (int i = menuPreset.syncDisks.Count - 1; i >= 0; i--)
                    {
                        var entry = menuPreset.syncDisks[i];
                        if (entry == null) continue;
                        foreach (string wanted in names)
                        {
                            if (entry.name != wanted) continue;
                            menuPreset.syncDisks.RemoveAt(i);
                            menuPresetEntriesRemoved++;
                            break;
                        }
                    }
                }
            }

            Plugin.L.LogInfo($"=== remove pass complete: {removed} from Toolbox, {menuPresetEntriesRemoved} across {menuPresetsTouched} menu presets ===");
        }
    }
}
