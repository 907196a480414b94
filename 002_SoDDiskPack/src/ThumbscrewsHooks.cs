/*
 * Captures what the player ticked on a photo card at the moment the game answers that card's click
 * with one particular line, so ThumbscrewsDialog can read it later. A prefix and a finalizer on
 * OnLeftClick hold the clicked card in clicking for the length of the click. A prefix on
 * SpeechController.Speak stores witness, target, ticked keys and time into Thumbscrews, but only
 * while clicking is set.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;
using BepInEx.Logging;

namespace SoDDiskPack
{
    [HarmonyPatch]
    internal static class ThumbscrewsHooks
    {
        static PhotoSelectButtonController clicking;   // the ticked card while its click runs
        /// <summary>
        /// Speak captures only when ddsMessage equals this id exactly.
        /// </summary>
        const string NotEnough = "a6815309-f9d4-40b0-8a1e-3ec3550c64a2";

        [HarmonyPrefix]
        [HarmonyPatch(typeof(PhotoSelectButtonController), "OnLeftClick")]
        static void ClickOn(PhotoSelectButtonController __instance) { clicking = __instance; }

        /// <summary>
        /// A finalizer runs even when OnLeftClick throws, so clicking never outlives the click that
        /// set it.
        /// </summary>
        [HarmonyFinalizer]
        [HarmonyPatch(typeof(PhotoSelectButtonController), "OnLeftClick")]
        static void ClickOff() { clicking = null; }

        // When a card's click makes the witness speak the not-enough line, the ticks are
        // captured here, where the card is still live.
        [HarmonyPrefix]
        [HarmonyPatch(typeof(SpeechController), "Speak",
            new Type[] { typeof(string), typeof(bool), typeof(bool), typeof(Human),
                         typeof(SideJob), typeof(Human.InteractionDialogInstance) })]
        static void Speak(SpeechController __instance, string ddsMessage)
        {
            try
            {
                if (clicking == null || ddsMessage != NotEnough || !Thumbscrews.Installed()) return;
                // The speaker must cast to Human and must not be the player; the card's citizen
                // becomes the target.
                Human who = __instance.actor != null ? __instance.actor.TryCast<Human>() : null;
                Human about = clicking.citizen;
                if (who == null || about == null || who.isPlayer) return;

                // Only the chips that are ticked right now, on this exact card
                List<Evidence.DataKey> ticked = new List<Evidence.DataKey>();
                var chips = clicking.element != null ? clicking.element.dk : null;
                var wit = about.evidenceEntry;
                if (chips != null && wit != null)
                {
                    // Collects the keys tied to the card element's keys in the target's evidence
                    // entry, dropping duplicates.
                    var tied = wit.GetTiedKeys(chips);
                    for (int i = 0; tied != null && i < tied.Count; i++)
                        if (!ticked.Contains(tied[i])) ticked.Add(tied[i]);
                }
                // The prefix returns void, so the game's Speak still runs after the capture.
                Thumbscrews.Witness = who;
                Thumbscrews.Target = about;
                Thumbscrews.Keys = ticked;
                Thumbscrews.At = Time.unscaledTime;
            }
            catch (Exception e) { Plugin.L.LogInfo("Thumbscrews: " + e.Message); }
        }

    }
}
