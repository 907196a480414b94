using BepInEx.Configuration;
using UnityEngine;

namespace SoDDiskPack
{
    /// <summary>
    /// Settings for the Low Profile disk: cheaper fines, a shorter footstep range
    /// and a chance that frightened citizens cower. Level() reports how many copies
    /// of the disk are installed.
    /// </summary>
    internal static class LowProfile
    {
        /// <summary>
        /// These are null until Bind runs.
        /// </summary>
        internal static ConfigEntry<float> FineCut = null, StepCut = null, CowerChance = null;
        /// <summary>
        /// -1 means the level has not been looked up yet.
        /// </summary>
        private static int level = -1;
        /// <summary>
        /// Starting at -10 makes the first call look the level up, since unscaledTime starts near
        /// 0.
        /// </summary>
        private static float levelAt = -10f;

        internal static void Bind()
        {
            FineCut = Plugin.Cfg.Bind("LowProfileDisk", "FineReduction", 0.25f,
                "Installed: fines are this much cheaper (0.25 = 25% off).");
            StepCut = Plugin.Cfg.Bind("LowProfileDisk", "FootstepRangeCut", 3f,
                "Tier 1: how many metres less far your footsteps carry. A walk is usually heard 5 to 15 m away " +
                "depending on the floor, crouching 5 m less, running 5 m more.");
            CowerChance = Plugin.Cfg.Bind("LowProfileDisk", "CowerChance", 0.4f,
                "Tier 2: chance that a frightened citizen cowers instead of running, raising the alarm, calling " +
                "the enforcers or joining a fight against you (0.4 = 40%).");
        }

        /// <summary>
        /// Unscaled time keeps the refresh running while the game is paused.
        /// </summary>
        internal static int Level()
        {
            // The disk level is looked up again at most once a second.
            if (Time.unscaledTime - levelAt > 1f) { levelAt = Time.unscaledTime; level = Plugin.LevelOf("_Low Profile"); }
            return level;
        }
    }
}
