using System.Collections.Generic;
using BepInEx.Configuration;
using Il2CppInterop.Runtime;
using UnityEngine;
using HarmonyLib;

namespace SoDDiskPack
{
    /// <summary>"Low Profile" (0.12.1). Keeps heat off you. Three parts:
    /// * Installed: fines issued to you are 25% cheaper.
    /// * Tier 1: your footsteps carry less far (a fixed number of metres off how far they are usually heard).
    /// * Tier 2: when a citizen is spooked by you, there is a chance they cower instead of running, calling an enforcer or
    ///   joining a fight against you. The chance is per citizen, decided once and left alone for about a minute so nobody
    ///   dithers.
    /// Keys under [LowProfileDisk]: FineReduction, FootstepRangeCut, CowerChance.</summary>
    internal static class LowProfile
    {
        internal static void Bind()
        {
            FineCut = Plugin.Cfg.Bind("LowProfileDisk", "FineReduction", 0.25f, "Installed: fines are this much cheaper (0.25 = 25% off).");
            StepCut = Plugin.Cfg.Bind("LowProfileDisk", "FootstepRangeCut", 3f, "Tier 1: how many metres less far your footsteps carry. A walk is usually heard 5 to 15 m away depending on the floor, crouching 5 m less, running 5 m more.");
            CowerChance = Plugin.Cfg.Bind("LowProfileDisk", "CowerChance", 0.4f, "Tier 2: chance that a frightened citizen cowers instead of running, raising the alarm, calling the enforcers or joining a fight against you (0.4 = 40%).");
        }

        /// <summary>Current level (0 = dormant); re-reads it at most once a second. -1 before a save is loaded.</summary>
        internal static int Level()
        {
            // Unscaled time keeps the re-read going while the game is paused; the -10 start forces
            // a read on the first call.
            if (Time.unscaledTime - levelAt > 1.0f)
            {
                levelAt = Time.unscaledTime;
                level = Plugin.LevelOf("_Low Profile");
            }
            return level;
        }

        internal static ConfigEntry<float> FineCut;
        internal static ConfigEntry<float> StepCut;
        internal static ConfigEntry<float> CowerChance;
        static int level = -1;
        static float levelAt = -10f;
    }

    [HarmonyPatch]
    internal static class LowProfileHooks
    {
        /// <summary>Installed: a fine assessed on you comes out smaller.</summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(StatusController.StatusCount), nameof(StatusController.StatusCount.GetPenaltyAmount))]
        static void Fine(ref int __result)
        {
            try
            {
                // Level is 0 or more once the disk is installed; -1 means no save is loaded.
                if (__result <= 0 || LowProfile.Level() < 0) return;
                // Clamp01 keeps the fine between zero and its full amount; a fine of 3 at 0.25
                // becomes 2.25, which rounds to 2.
                __result = Mathf.RoundToInt(__result * (1f - Mathf.Clamp01(LowProfile.FineCut.Value)));
            }
            catch { /* a missed cut is better than none */ }
        }

        /// <summary>Tier 1: bracket every player footstep with its hearing range shortened, so listeners work off
        /// the shorter figure.</summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(AudioController), nameof(AudioController.PlayWorldFootstep))]
        static void StepOn(AudioEvent eventPreset, Actor actor, out float __state)
        {
            // NaN marks "range untouched", so StepOff restores only what StepOn actually changed.
            __state = float.NaN;
            try
            {
                if (eventPreset == null || actor == null || !actor.isPlayer || LowProfile.Level() < 1) return;
                // The range lives on the shared AudioEvent preset, so the original is saved here
                // for StepOff to restore after the one call.
                __state = eventPreset.hearingRange;
                // Max keeps a negative setting from lengthening the range; with the default 3, a
                // 10 m step is heard at 7 m.
                eventPreset.hearingRange = __state - Mathf.Max(0f, LowProfile.StepCut.Value);
            }
            catch { /* footsteps at full range are the safe outcome */ }
        }

        /// <summary>
        /// A finalizer runs even when PlayWorldFootstep throws, so the shortened range on the
        /// shared preset is always put back.
        /// </summary>
        [HarmonyFinalizer]
        [HarmonyPatch(typeof(AudioController), nameof(AudioController.PlayWorldFootstep))]
        static void StepOff(AudioEvent eventPreset, float __state)
        {
            try
            {
                if (!float.IsNaN(__state) && eventPreset != null) eventPreset.hearingRange = __state;
            }
            catch { /* leave it */ }
        }

        /// <summary>Tier 2: swap a frightened actor's reaction to you for "Cowering". NPCs are governed by NewAIController.
        /// The swap applies to an actor who has decided to flee/fight/raise the alarm *because of the player*.</summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(NewAIController), nameof(NewAIController.CreateNewAction))]
        static void Action(NewAIController __instance, NewAIGoal newGoal, ref AIActionPreset newPreset)
        {
            try
            {
                if (newPreset == null || !Swappable.Contains(newPreset.name) || LowProfile.Level() < 2) return;
                Human human = __instance.human;
                if (human == null || human.isPlayer || human.isEnforcer) return;
                // A missing goal gives an empty name, which matches none of the goals below, so no
                // swap happens.
                string goal = newGoal != null && newGoal.preset != null ? newGoal.preset.name : "";
                bool reactsToYou = goal == "Flee" || goal == "ReactToBody"
                    || (goal == "Investigate" && __instance.persuitTarget != null && __instance.persuitTarget.isPlayer);
                if (!reactsToYou) return;

                float now = Time.unscaledTime;
                // Each citizen keeps one decision for 60 seconds of unscaled time, then rolls
                // again.
                if (!decided.TryGetValue(human.humanID, out var rec) || now > rec.until)
                {
                    // At 0.4, about 40% of rolls cower; a setting of 1 or more always cowers, 0 or
                    // less never does.
                    rec = (UnityEngine.Random.value < Mathf.Clamp01(LowProfile.CowerChance.Value), now + 60f);
                    decided[human.humanID] = rec;
                }
                if (!rec.cowers) return;

                // A null result is not kept, so the search and its warning repeat on later calls
                // until the action is found.
                if (cowering == null) cowering = Find("Cowering");
                if (cowering == null) return;
                newPreset = cowering;
            }
            catch { /* citizens keep reacting normally */ }
        }

        static AIActionPreset Find(string name)
        {
            try
            {
                foreach (var o in Resources.FindObjectsOfTypeAll(Il2CppType.Of<AIActionPreset>()))
                {
                    var p = o.TryCast<AIActionPreset>();
                    if (p != null && p.name == name) return p;
                }
            }
            catch { /* resources not ready this early */ }
            Plugin.L.LogWarning("Low Profile: no '" + name + "' action found; citizens will not cower");
            return null;
        }

        static readonly HashSet<string> Swappable = new HashSet<string> { "RunAway", "TriggerAlarm", "CallEnforcers", "Attack", "Chase" };
        static AIActionPreset cowering;
        /// (cowers?, decided until)
        static readonly Dictionary<int, (bool cowers, float until)> decided = new Dictionary<int, (bool, float)>();
    }
}
