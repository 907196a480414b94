/*
 * Supplies the custom dialog option that makes a witness name someone matching the card the player
 * ticked. IsDialogShown offers it only while Thumbscrews.Installed() and Thumbscrews.Fresh for
 * that citizen both hold, and ShouldDialogSucceedOverride forces success. OnDialogExecute then
 * reads the Target and Keys that ThumbscrewsHooks stored during the card click. From the ticked
 * clues it builds a weighted pool of people the witness knows who fit, picks one at random and has
 * the witness reveal a sighting of them. Tab optionally registers the message id with another mod
 * through reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using BepInEx.Logging;
using SOD.Common;
using SOD.Common.Helpers.DialogObjects;
using SOD.Common.Helpers;
using Random = UnityEngine.Random;

namespace SoDDiskPack
{
    internal sealed class ThumbscrewsDialog : IDialogLogic
    {
        /// <summary>
        /// Tab passes whatever value this holds at the moment it runs.
        /// </summary>
        internal static string MsgId = "";
        internal static bool Tabbed;
        /// <summary>
        /// Together with Tabbed, limits IsDialogShown to a single extra Tab call.
        /// </summary>
        internal static bool Retried;

        // Files this line under DialogUIRework's "Investigation" tab if that mod is loaded.
        // Found by name at call time because our assembly cannot reference it.
        internal static bool Tab()
        {
            try
            {
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    var tab = a.GetType("DialogUIRework.TabbedDialogUI");
                    var m = tab?.GetMethod("AddIDs");
                    // Skips assemblies that lack the type or its AddIDs method; the first assembly
                    // that has both is used and Tab returns true.
                    if (m == null) continue;
                    m.Invoke(null, new object[] { "Investigation", new string[] { MsgId } });
                    return true;
                }
            }
            catch { }
            return false;
        }

        public bool IsDialogShown(DialogPreset preset, Citizen saysTo, SideJob jobRef)
        {
            // Retried is set even when this second Tab call fails, so no further attempts follow.
            if (!Tabbed && !Retried) { Retried = true; Tabbed = Tab(); }   // one more try at first show
            return Thumbscrews.Installed() && Thumbscrews.Fresh(saysTo);
        }

        /// <summary>
        /// Success is forced so the outcome is decided in OnDialogExecute rather than by the game's
        /// own check.
        /// </summary>
        public DialogController.ForceSuccess ShouldDialogSucceedOverride(
            DialogController instance, EvidenceWitness.DialogOption dialog,
            Citizen saysTo, NewNode where, Actor saidBy) => DialogController.ForceSuccess.Success;

        public void OnDialogExecute(DialogController instance, Citizen saysTo, Interactable saysToInteractable,
            NewNode where, Actor saidBy, bool success, NewRoom roomRef, SideJob jobRef)
        {
            try
            {
                // The witness and target were captured where the card was still live.
                if (!Thumbscrews.Fresh(saysTo) || Thumbscrews.Target == null)
                {
                    Lib.Dialogs.Speak(saysTo, "Who are we talking about again?", true);
                    return;
                }
                Human witness = saysTo;
                Human target = Thumbscrews.Target;
                var keys = Thumbscrews.Keys;
                // The captured witness is cleared once the target and keys have been copied to
                // locals.
                Thumbscrews.Witness = null;

                if (target.humanID == witness.humanID)
                {
                    Lib.Dialogs.Speak(saysTo, "Are you serious? That's me.", true);
                    return;
                }
                if (target.isPlayer)
                {
                    Lib.Dialogs.Speak(saysTo, "Is this a joke? That's you.", true);
                    return;
                }

                var clues = new List<Evidence.DataKey>();
                foreach (var k in keys) if (ThumbscrewsMatch.IsClue(k)) clues.Add(k);
                // Refuses unless enough clue keys were ticked or one of them is a name; with
                // MinClues at 2, hair alone is refused, while surName alone goes through.
                if (clues.Count < Thumbscrews.MinClues.Value
                    && !clues.Any(ThumbscrewsMatch.IsName))
                {
                    Lib.Dialogs.Speak(saysTo, "Ease up! That could be half the city.", true);
                    return;
                }

                // The pool is who the witness is acquainted with and who fits what the card
                // shows, each weighted by how well the witness knows them.
                var pool = new List<(Human h, float w)>();
                float total = 0f;
                var acqs = witness.acquaintances;
                for (int i = 0; acqs != null && i < acqs.Count; i++)
                {
                    var a = acqs[i];
                    if (a == null) continue;
                    Human other = null;
                    try { other = a.GetOther(witness); } catch { }
                    if (other == null || other.humanID == witness.humanID || other.isPlayer) continue;
                    if (!ThumbscrewsMatch.Fits(other, target, clues)) continue;
                    // Floors the weight at 0.05 so an acquaintance the witness barely knows still
                    // has a small chance.
                    float rel = Mathf.Max(0.05f, a.known);
                    pool.Add((other, rel));
                    total += rel;
                }
                // Fits always accepts the target compared with itself, so the target joins the
                // pool whenever it is missing, weighted by the target's acquaintance record of the
                // witness; without such a record it stays out.
                if (ThumbscrewsMatch.Fits(target, target, clues)
                    && !pool.Exists(p => p.h.humanID == target.humanID))
                {
                    try
                    {
                        if (target.FindAcquaintanceExists(witness, out Acquaintance acq) && acq != null)
                        {
                            float rel = Mathf.Max(0.05f, acq.known);
                            pool.Add((target, rel));
                            total += rel;
                        }
                    }
                    catch { }
                }
                if (pool.Count == 0)
                {
                    Lib.Dialogs.Speak(saysTo, "I swear, I don't know anyone like that!", true);
                    return;
                }

                // Roulette selection: with weights 0.5, 0.3 and 0.2 (total 1.0) and a roll of
                // 0.65, the first subtraction leaves 0.15 and the second leaves -0.15, so the
                // second person is picked.
                float roll = Random.Range(0f, total);
                // Defaults to the last entry in case float rounding keeps roll above zero after
                // every subtraction.
                Human picked = pool[pool.Count - 1].h;
                foreach (var p in pool)
                {
                    roll -= p.w;
                    if (roll <= 0f) { picked = p.h; break; }
                }

                Lib.Dialogs.Speak(saysTo, "Alright, alright! Sounds like " + picked.GetCitizenName() + ".", false);
                try { witness.RevealSighting(picked, true, false, witness.speechController, true); }
                catch (Exception e) { Plugin.L.LogInfo("Thumbscrews sighting: " + e.Message); }
            }
            catch (Exception e) { Plugin.L.LogInfo("Thumbscrews: " + e); }
        }
    }
}
