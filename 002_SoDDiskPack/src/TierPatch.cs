using HarmonyLib;

namespace SoDDiskPack
{
    /// <summary>
    /// Runs Plugin.RecomputeAll before the game applies a sync disk change.
    /// </summary>
    [HarmonyPatch(typeof(UpgradeEffectController), nameof(UpgradeEffectController.OnSyncDiskChange))]
    public static class TierPatch
    {
        /// <summary>
        /// As a prefix this runs before the game's own handling of every sync disk change.
        /// </summary>
        private static void Prefix() { Plugin.RecomputeAll(); }
    }
}
