using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using BepInEx.Logging;
using Object = UnityEngine.Object;

namespace SoDDiskPack
{
    /// <summary>
    /// Raises the size SetSlotSize is given by the installed upgrades. Above 12 the extra
    /// slots are held aside while the game works with 12, and restored afterwards.
    /// </summary>
    [HarmonyPatch(typeof(FirstPersonItemController), nameof(FirstPersonItemController.SetSlotSize))]
    public static class InventoryPatch
    {
        /// <summary>
        /// Sums the per-tier slot counts from the comma list for the first `level` tiers. With
        /// "1,2,3" and level 2 the result is 3. Entries that do not parse add nothing, and a level
        /// past the list end stops at the list length. Level zero or below adds nothing.
        /// </summary>
        private static int TierSlots(int level)
        {
            int add = 0;
            string[] tiers = (Plugin.DpTierSlots.Value ?? "").Split(',');
            for (int i = 0; i < level && i < tiers.Length; i++)
                if (int.TryParse(tiers[i].Trim(), out int v)) add += v;
            return add;
        }

        // One line per upgrade whose disk has an inventory effect, with that effect's value.
        private static void LogInventoryDisks()
        {
            try
            {
                var up = UpgradesController.Instance;
                if (up?.upgrades == null) return;
                foreach (var entry in up.upgrades)
                {
                    var p = entry?.preset;
                    if (p == null) continue;
                    var parts = new System.Collections.Generic.List<string>();
                    // Matches effect names containing "nventory" case-insensitively, so both
                    // capitalisations are caught. A missing value list or a shorter one logs 0.
                    void Opt(string tag, Il2CppSystem.Collections.Generic.List<SyncDiskPreset.UpgradeEffect> fx,
                             Il2CppSystem.Collections.Generic.List<float> vals)
                    {
                        for (int i = 0; fx != null && i < fx.Count; i++)
                            if (fx[i].ToString().IndexOf("nventory", StringComparison.OrdinalIgnoreCase) >= 0)
                                parts.Add(tag + " " + fx[i] + " " + (vals != null && i < vals.Count ? vals[i] : 0f));
                    }
                    if (p.mainEffect1 == SyncDiskPreset.Effect.Inventory_Find)
                        parts.Add("main1 " + p.mainEffect1Value);
                    if (p.mainEffect2 == SyncDiskPreset.Effect.Inventory_Find)
                        parts.Add("main2 " + p.mainEffect2Value);
                    if (p.mainEffect3 == SyncDiskPreset.Effect.Inventory_Find)
                        parts.Add("main3 " + p.mainEffect3Value);
                    if (p.sideEffect == SyncDiskPreset.Effect.Inventory_Find)
                        parts.Add("side " + p.sideEffectValue);
                    Opt("opt1", p.option1UpgradeEffects, p.option1UpgradeValues);
                    Opt("opt2", p.option2UpgradeEffects, p.option2UpgradeValues);
                    Opt("opt3", p.option3UpgradeEffects, p.option3UpgradeValues);
                    if (parts.Count > 0)
                        Plugin.L.LogInfo("[SLOTS] disk " + p.name + " state " + entry.state + " level " + entry.level + ": " + string.Join(", ", parts));
                }
            }
            catch (Exception e) { Plugin.L.LogInfo("[SLOTS] disk list failed: " + e.Message); }
        }

        /// <summary>
        /// Starts at -1, which is never a real size, so the first call always logs.
        /// </summary>
        static int lastLogged = -1;

        static void Prefix(FirstPersonItemController __instance, ref int newSize,
            out List<FirstPersonItemController.InventorySlot> __state)
        {
            __state = null;
            int req = newSize;

            int pockets = Plugin.LevelOf("_Deep Pockets");
            int extra = TierSlots(pockets);
            if (Plugin.LevelOf("_Tailored Coat") >= 1) extra += Plugin.CoatUpgradeSlots.Value;
            if (Plugin.LevelOf("_Smuggler's Lining") >= 1) extra += Plugin.LiningUpgradeSlots.Value;
            int vanillaMax = Math.Min(Plugin.MaxInventorySlots.Value, 18);
            // Upgrades only ever grow the size and never push it past the cap. The cap is at most
            // 18. If the game already asks for more than the cap, its request is kept. Asked 8
            // with extra 6 and cap 12, the result is 12.
            int eff = Math.Max(req, Math.Min(req + extra, vanillaMax));

            // Log only when the effective size changes, never once per call, so repeated
            // calls do not spam the log.
            if (eff != lastLogged)
            {
                lastLogged = eff;
                LogInventoryDisks();
                Plugin.L.LogInfo("[SLOTS] game asked " + req + ", Deep Pockets tier " + pockets +
                    ", upgrades add " + extra + ", size " + eff +
                    " (default " + (GameplayControls.Instance?.defaultInventorySlots ?? -1) + ")");
            }
            newSize = eff;
            // The game itself handles at most 12 slots. Slots beyond 12 are held aside in __state
            // and the game is given 12.
            if (eff > 12)
            {
                __state = BigInventory.HoldAside(__instance, eff);
                newSize = 12;
            }
        }

        /// <summary>
        /// Runs with a null __state whenever the size stayed at 12 or below.
        /// </summary>
        static void Postfix(FirstPersonItemController __instance, List<FirstPersonItemController.InventorySlot> __state)
        {
            BigInventory.Restore(__instance, __state);
        }
    }
}
