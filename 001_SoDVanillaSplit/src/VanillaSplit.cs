/*
 * Pays a one-time lump sum when a money-per-item sync disk effect is first installed, covering
 * items found before the disk. The patch wraps UpgradesController.InstallSyncDisk. The prefix
 * records each of the three effect values before the install runs, and the postfix compares
 * against them. For each effect that went from zero to positive, it counts the matching finds and
 * pays the per-item rate for those not yet paid. Paid counts are cached in memory and kept in a
 * key=value file in the BepInEx config folder, keyed by game and effect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace SoDVanillaSplit
{
    [HarmonyPatch(typeof(UpgradesController), "InstallSyncDisk")]
    internal static class UrbexRetro
    {
        /// <summary>
        /// The order of this array also indexes the __state snapshot, so prefix and postfix stay
        /// aligned only while both read this one array.
        /// </summary>
        private static readonly SyncDiskPreset.Effect[] Kinds = new[] { SyncDiskPreset.Effect.MoneyForBlueprints, SyncDiskPreset.Effect.MoneyForAddresses, SyncDiskPreset.Effect.MoneyForPasscodes };
        private static Dictionary<string, int> paid;
        private static string PaidFile { get { return Path.Combine(Paths.ConfigPath, "alnotra.sod.vanillasplit.retro.txt"); } }
        /// <summary>
        /// Loads the file once, on first use, and splits each line at its last '='. Lines with no
        /// key, or whose value does not parse as an integer, are skipped. A later duplicate key
        /// overwrites an earlier one, and a read error keeps whatever was parsed before it.
        /// </summary>
        private static Dictionary<string, int> Paid
        {
            get
            {
                if (paid != null) return paid;
                paid = new Dictionary<string, int>();
                try
                {
                    if (File.Exists(PaidFile))
                        foreach (var line in File.ReadAllLines(PaidFile))
                        {
                            var i = line.LastIndexOf('=');
                            int v;
                            if (i > 0 && int.TryParse(line.Substring(i + 1), out v)) paid[line.Substring(0, i)] = v;
                        }
                }
                catch {}
                return paid;
            }
        }
        private static void Save()
        {
            // Rewrites the whole file from the cache on every call; a write failure is only
            // logged, so the in-memory counts can run ahead of the file.
            try { File.WriteAllLines(PaidFile, Paid.Select(kv => kv.Key + "=" + kv.Value)); }
            catch (Exception ex) { Plugin.L.LogWarning("[RETRO] could not save: " + ex.Message); }
        }

        // snapshot taken BEFORE the install writes the boost
        private static void Prefix(out float[] __state)
        {
            __state = new float[Kinds.Length];
            // If a lookup throws, the remaining slots stay 0, so the postfix treats those effects
            // as first installs.
            try { for (var i = 0; i < Kinds.Length; i++) __state[i] = UpgradeEffectController.Instance.GetUpgradeEffect(Kinds[i]); }
            catch {}
        }

        private static void Postfix(float[] __state)
        {
            if (!Plugin.InstallPayout.Value) return;
            for (var c = 0; c < Kinds.Length; c++)
            {
                try
                {
                    if (__state[c] > 0f) continue; // this install was a raise, not the first
                    var per = Mathf.RoundToInt(UpgradeEffectController.Instance.GetUpgradeEffect(Kinds[c]));
                    if (per <= 0) continue; // no card of this kind on disk
                    var count = Count(Kinds[c]);
                    // The Paid file accumulates from every save - it does not belong to this one. Without a
                    // per-game id, research made on a previous city would count as unpaid here.
                    var key = Game() + "|" + Kinds[c];
                    int done;
                    Paid.TryGetValue(key, out done);
                    // Example: 12 found and 5 already paid gives owed 7 and stores 12. If the
                    // count falls to 3, the stored value stays 5 and nothing is paid.
                    var owed = count - done;
                    Paid[key] = Mathf.Max(count, done);
                    Save();
                    if (owed <= 0) { Plugin.L.LogInfo("[RETRO] " + Kinds[c] + ": nothing new since the last payout (" + count + " known)"); continue; }
                    GameplayController.Instance.AddMoney(per * owed, true, Reason(Kinds[c]));
                    Plugin.L.LogInfo("[RETRO] " + Kinds[c] + ": paid " + (per * owed) + " for " + owed + " found before the disk (" + per + " each, " + count + " known)");
                }
                catch (Exception ex) { Plugin.L.LogWarning("[RETRO] " + Kinds[c] + " payout failed: " + ex.Message); }
            }
        }
        /// <summary>
        /// Any kind other than blueprints or addresses falls through to the passcode count, which
        /// is 0 when the list is null.
        /// </summary>
        private static int Count(SyncDiskPreset.Effect kind)
        {
            var n = 0;
            if (kind == SyncDiskPreset.Effect.MoneyForBlueprints)
            { foreach (var r in CityData.Instance.roomDirectory) if (r != null && r.explorationLevel > 0) n++; }
            else if (kind == SyncDiskPreset.Effect.MoneyForAddresses)
            {
                // only addresses (LivesAt) that have been found
                foreach (Fact f in GameplayController.Instance.factList)
                    if (f != null && f.isFound && f.preset != null && f.preset.name == "LivesAt") n++;
            }
            else n = GameplayController.Instance.acquiredPasscodes?.Count ?? 0;
            return n;
        }
        private static string Reason(SyncDiskPreset.Effect kind)
        {
            // Payment category passed to AddMoney, chosen to match the effect being paid.
            return kind == SyncDiskPreset.Effect.MoneyForBlueprints ? "moneyforblueprints"
                 : kind == SyncDiskPreset.Effect.MoneyForAddresses ? "moneyforaddresses" : "moneyforpasscodes";
        }
        // The current game: the city's instance id, otherwise name+seed.
        private static string Game()
        {
            var g = "";
            try { g = CityData.Instance.GetCurrentGameInstanceID(); } catch {}
            // The fallback is used when the id lookup throws or returns empty.
            if (string.IsNullOrEmpty(g)) g = CityData.Instance.cityName + "-" + CityData.Instance.seed;
            // '|' separates the game part from the effect in Paid keys, so it is removed from the
            // game part.
            return g.Replace("|", "/");
        }
    }
    /// <summary>
    /// Plain field holder with no behavior of its own.
    /// </summary>
    public class SplitDef
    {
        public string DiskName, Parent;
        public int Branch, Tiers, Price;
    }
}
