using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using BepInEx.Logging;
using SOD.Common;
using Il2CppInterop.Runtime;

namespace SoDDiskPack
{
    internal static class Thumbscrews
    {
        internal static ConfigEntry<int> MinClues = null;
        internal static void Register()
        {
            // Defaults to 2. Any name part passes on its own regardless of this count.
            MinClues = Plugin.Cfg.Bind("Thumbscrews", "MinimumClues", 2,
                "How many things about the person's looks or whereabouts the card must show before " +
                "the witness can name anyone. Any part of the name is enough on its own.");
            try
            {
                ThumbscrewsDialog.MsgId = Lib.Dialogs.Builder().SetText("[Thumbscrews] Think harder. Anyone you know fit this?")
                    .ModifyDialogOptions(p => p.ranking = int.MaxValue)
                    .SetDialogLogic(new ThumbscrewsDialog()).CreateAndRegister().Preset.msgID;
                // If that mod was not loaded yet, IsDialogShown tries once more at the first
                // showing.
                ThumbscrewsDialog.Tabbed = ThumbscrewsDialog.Tab();   // if DialogUIRework loaded before us
            }
            catch (Exception e) { Plugin.L.LogError("Thumbscrews dialog: " + e); }
        }

        internal static List<Evidence.DataKey> Keys = new List<Evidence.DataKey>();
        internal static Human Witness;     // who was asked, captured before the dialog cleared it
        internal static Human Target;
        /// <summary>
        /// Starts at -1 so nothing counts as fresh until a capture has happened.
        /// </summary>
        internal static float At = -1f;

        /// <summary>
        /// A capture counts only for the same witness and only within 120 unscaled seconds. Pausing
        /// the game does not extend the window.
        /// </summary>
        internal static bool Fresh(Citizen saysTo)
            => Witness != null && saysTo != null && Witness.humanID == saysTo.humanID &&
               Time.unscaledTime - At < 120f;
        /// <summary>
        /// Any level of zero or above counts as installed.
        /// </summary>
        internal static bool Installed() => Plugin.LevelOf("_Thumbscrews") >= 0;
    }
}
