/*
 * Harmony prefix on InteriorCreator.StartLoading that removes every sync disk whose name matches
 * an entry in Splits.Parents from Toolbox.Instance.allSyncDisks before loading runs, but only when
 * Plugin.RemoveParents is on. The first call always logs the disk count and the number of parent
 * matches, whatever the setting.
 */
using HarmonyLib;

namespace SoDVanillaSplit;

[HarmonyPatch(typeof(InteriorCreator), nameof(InteriorCreator.StartLoading))]
public static class LootRemovePatch
{
    private static bool _loggedFirstCall = false; // one-shot diagnostic

    // Prefix on every chunk generation: before the game builds its loot and disk pools, the
    // parents are taken out of allSyncDisks.
    private static void Prefix()
    {
        if (!_loggedFirstCall)
        {
            _loggedFirstCall = true;
            // Counted before any removal on this call, so the log shows the list as the game
            // supplied it.
            int count = Toolbox.Instance?.allSyncDisks?.Count ?? 0;

            int parentCount = 0;
            var disks = Toolbox.Instance?.allSyncDisks;
            if (disks != null)
            {
                foreach (var d in disks)
                {
                    if (d == null) continue;
                    foreach (var parent in Splits.Parents)
                    {
                        if (d.name == parent)
                        {
                            parentCount++;
                            break;
                        }
                    }
                }
            }
            Plugin.L.LogInfo($"[LOOT] first call, allSyncDisks={count}, parents present={parentCount}");
        }

        // With the setting off, only the first-call diagnostic runs and the list is left
        // unchanged.
        if (!Plugin.RemoveParents.Value) return;

        var allDisks = Toolbox.Instance?.allSyncDisks;
        if (allDisks == null) return;

        int removed = 0;
        // Walking backwards keeps RemoveAt from shifting entries not yet visited, so for [A, P, P]
        // with P a parent, both P entries go and removed is 2.
        for (int i = allDisks.Count - 1; i >= 0; i--)
        {
            var disk = allDisks[i];
            if (disk == null) continue;

            foreach (var parent in Splits.Parents)
                if (disk.name == parent)
                {
                    allDisks.RemoveAt(i);
                    removed++;
                    // Stops after one removal at this index, so a second parent match can't remove
                    // the entry that has shifted into slot i.
                    break;
                }
        }

        // Once the parents are gone, later chunk generations remove nothing and stay silent.
        if (removed > 0)
            Plugin.L.LogInfo($"=== LOOT PASS: removed {removed} parents at chunk generation ===");
    }
}
