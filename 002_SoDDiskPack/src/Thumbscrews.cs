using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace SoDDiskPack
{
    // Thumbscrews makes a witness who didn't recognise a mugshot give a name instead.
    //
    // When the witness answers a shown photo with the "not enough info" reply, the
    // photo's tied keys are snapshotted. A dialog option then lets the player press
    // them: if the card shows enough clues, the witness names an acquaintance who
    // fits, weighted by how well they know them, reveals a sighting of that person
    // and the person's card is pinned to the case that was asked about.
    internal static class Thumbscrews
    {
        /// <summary>
        /// Bound in Register and read in OnDialogExecute.
        /// </summary>
        internal static ConfigEntry<int> MinClues;

        // The witness who just refused, the person on the card, and the card's keys.
        internal static Human Witness;
        internal static Human Target;
        internal static List<Evidence.DataKey> Keys = new List<Evidence.DataKey>();
        /// <summary>
        /// Holds -1 until the first refusal is snapshotted.
        /// </summary>
        internal static float At = -1f;

        // The case the shown mugshot belongs to.
        internal static Case AskedFor;

        /// <summary>
        /// True only for the same witness, and only within 120 seconds of the refusal. The time is
        /// unscaled, so the window keeps running while timeScale is 0.
        /// </summary>
        internal static bool Fresh(Citizen saysTo)
        {
            return Witness != null && saysTo != null
                && Witness.humanID == saysTo.humanID
                && Time.unscaledTime - At < 120f;
        }

        /// <summary>
        /// Any level of 0 or more counts as installed. The coat upgrades, by contrast, need at
        /// least 1.
        /// </summary>
        internal static bool Installed() { return Plugin.LevelOf("_Thumbscrews") >= 0; }

        internal static void Register()
        {
            MinClues = Plugin.Cfg.Bind("Thumbscrews", "MinimumClues", 2,
                "How many things about the person's looks or whereabouts the card must show before the witness can name anyone. Any part of the name is enough on its own.");
            NamePin.Enabled = Plugin.Cfg.Bind("Thumbscrews", "PinNamedPerson", true,
                "When a witness names someone after you show them a card (with Thumbscrews or the game's own \"Do you know this person?\"), pin that person's card to the case you asked about, or else the active case. Works without the disk. Nothing is pinned if the person is already on that board.");

            // Highest ranking, and the preset is kept from being unloaded.
            try
            {
                ThumbscrewsDialog.MsgId = SOD.Common.Lib.Dialogs.Builder()
                    .SetText("[Thumbscrews] Think harder. Anyone you know fit this?")
                    .ModifyDialogOptions(p => { p.ranking = int.MaxValue;
                        p.hideFlags |= HideFlags.DontUnloadUnusedAsset; })
                    .SetDialogLogic(new ThumbscrewsDialog())
                    .CreateAndRegister().Preset.msgID;
                // This can fail if DialogUIRework is not loaded yet. IsDialogShown retries once.
                ThumbscrewsDialog.Tabbed = ThumbscrewsDialog.Tab();
            }
            catch (System.Exception e) { Plugin.L.LogError("Thumbscrews dialog: " + e); }
        }
    }

    [HarmonyPatch]
    internal static class ThumbscrewsHooks
    {
        // The photo button being clicked, set for the duration of the click.
        private static PhotoSelectButtonController clicking;
        /// <summary>
        /// One cap of 40 info lines, shared by ClickOn and Speak.
        /// </summary>
        private static int logs;

        // The witness's reply when the shown card gives too little to go on.
        private const string NotEnough = "a6815309-f9d4-40b0-8a1e-3ec3550c64a2";

        [HarmonyPrefix]
        [HarmonyPatch(typeof(PhotoSelectButtonController), nameof(PhotoSelectButtonController.OnLeftClick))]
        private static void ClickOn(PhotoSelectButtonController __instance)
        {
            // Speak and Named act only while this is set, which ties them to replies given during
            // the click.
            clicking = __instance;
            if (logs++ < 40) Plugin.L.LogInfo("[THUMBSCREWS] photo shown to a witness");
        }

        /// <summary>
        /// As a finalizer this clears clicking even if OnLeftClick throws, so later unrelated
        /// speech isn't taken as a photo reply.
        /// </summary>
        [HarmonyFinalizer]
        [HarmonyPatch(typeof(PhotoSelectButtonController), nameof(PhotoSelectButtonController.OnLeftClick))]
        private static void ClickOff() { clicking = null; }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Human), nameof(Human.RevealSighting),
            new System.Type[] { typeof(Human), typeof(bool), typeof(bool),
                typeof(SpeechController), typeof(bool) })]
        private static void Named(Human prospectCitizen)
        {
            // Only sightings revealed during a photo click are pinned here. The Thumbscrews path
            // pins for itself in OnDialogExecute.
            if (clicking == null) return;
            try { NamePin.Pin(prospectCitizen, NamePin.CaseOf(clicking.element)); }
            catch (System.Exception e) { Plugin.L.LogInfo("Thumbscrews name pin: " + e.Message); }
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(SpeechController), nameof(SpeechController.Speak),
            new System.Type[] { typeof(string), typeof(bool), typeof(bool), typeof(Human),
                typeof(SideJob), typeof(Human.InteractionDialogInstance) })]
        private static void Speak(SpeechController __instance, string ddsMessage)
        {
            try
            {
                // Because of short-circuit order, logs only advances while a photo click is in
                // progress.
                if (clicking != null && logs++ < 40)
                    Plugin.L.LogInfo($"[THUMBSCREWS] witness reply to a photo: {ddsMessage} (not enough info: {ddsMessage == NotEnough}, disk installed: {Thumbscrews.Installed()})");
                if (clicking == null || ddsMessage != NotEnough || !Thumbscrews.Installed()) return;
                Human witness = __instance.actor != null ? __instance.actor.TryCast<Human>() : null;
                Human target = clicking.citizen;
                // The player's own speech never starts a snapshot.
                if (witness == null || target == null || witness.isPlayer) return;

                // Snapshot the keys tied to what the card shows.
                List<Evidence.DataKey> keys = new List<Evidence.DataKey>();
                var dk = clicking.element != null ? clicking.element.dk : null;
                var ev = target.evidenceEntry;
                if (dk != null && ev != null)
                {
                    var tied = ev.GetTiedKeys(dk);
                    for (int i = 0; tied != null && i < tied.Count; i++)
                        if (!keys.Contains(tied[i])) keys.Add(tied[i]);
                }
                // Overwrites any earlier snapshot. Only the latest refusal can be pressed.
                Thumbscrews.Witness = witness;
                Thumbscrews.Target = target;
                Thumbscrews.Keys = keys;
                Thumbscrews.At = Time.unscaledTime;
                // Taken now because clicking is cleared once the click ends.
                Thumbscrews.AskedFor = NamePin.CaseOf(clicking.element);
            }
            catch (System.Exception e) { Plugin.L.LogInfo("Thumbscrews: " + e.Message); }
        }
    }

    // The dialog option offered to a witness who just refused a photo.
    internal sealed class ThumbscrewsDialog : SOD.Common.Helpers.DialogObjects.IDialogLogic
    {
        /// <summary>
        /// Empty until Register builds the dialog.
        /// </summary>
        internal static string MsgId = "";
        private static int shownLogs;

        // Adds the option to DialogUIRework's Investigation tab, if that plugin is
        // loaded, through reflection so it isn't a hard dependency.
        internal static bool Tabbed;
        internal static bool Retried;

        /// <summary>
        /// Returns true at the first loaded assembly whose TabbedDialogUI has a public AddIDs. Any
        /// reflection failure, including an ambiguous overload match, returns false.
        /// </summary>
        internal static bool Tab()
        {
            try
            {
                foreach (var assembly in System.AppDomain.CurrentDomain.GetAssemblies())
                {
                    var type = assembly.GetType("DialogUIRework.TabbedDialogUI");
                    var method = type?.GetMethod("AddIDs");
                    if (method == null) continue;
                    method.Invoke(null, new object[] { "Investigation", new string[] { MsgId } });
                    return true;
                }
            }
            catch { }
            return false;
        }

        public bool IsDialogShown(DialogPreset preset, Citizen saysTo, SideJob jobRef)
        {
            // Retries registration once, on the first check, in case DialogUIRework loaded after
            // Register ran.
            if (!Tabbed && !Retried)
            {
                Retried = true;
                Tabbed = Tab();
            }
            bool shown = Thumbscrews.Installed() && Thumbscrews.Fresh(saysTo);
            if (Thumbscrews.Witness != null && shownLogs++ < 40)
                Plugin.L.LogInfo($"[THUMBSCREWS] option offered: {shown} (in the Investigation tab: {Tabbed})");
            return shown;
        }

        public DialogController.ForceSuccess ShouldDialogSucceedOverride(DialogController instance, EvidenceWitness.DialogOption dialog, Citizen saysTo, NewNode where, Actor saidBy)
        {
            // Always succeeds. Whether the witness names anyone is decided in OnDialogExecute.
            return DialogController.ForceSuccess.success;
        }

        public void OnDialogExecute(DialogController instance, Citizen saysTo,
            Interactable saysToInteractable, NewNode where, Actor saidBy,
            bool success, NewRoom roomRef, SideJob jobRef)
        {
            try
            {
                // A stale snapshot or a different witness gets a stock reply, and the snapshot is
                // left untouched.
                if (!Thumbscrews.Fresh(saysTo) || Thumbscrews.Target == null)
                {
                    SOD.Common.Lib.Dialogs.Speak(saysTo, "Who are we talking about again?", true);
                    return;
                }
                Human target = Thumbscrews.Target;
                var keys = Thumbscrews.Keys;
                // Clearing Witness makes the option single-use: Fresh fails until the next
                // refusal.
                Thumbscrews.Witness = null;

                if (target.humanID == saysTo.humanID)
                {
                    SOD.Common.Lib.Dialogs.Speak(saysTo, "Are you serious? That's me.", true);
                    return;
                }
                if (target.isPlayer)
                {
                    SOD.Common.Lib.Dialogs.Speak(saysTo, "Is this a joke? That's you.", true);
                    return;
                }

                // Enough clues, or any part of the name, are needed to name anyone.
                var clues = new List<Evidence.DataKey>();
                foreach (var key in keys)
                    if (ThumbscrewsMatch.IsClue(key)) clues.Add(key);
                // Example: with MinimumClues at 2, a single clue fails unless it is a name key.
                if (clues.Count < Thumbscrews.MinClues.Value && !clues.Exists(k => ThumbscrewsMatch.IsName(k)))
                {
                    SOD.Common.Lib.Dialogs.Speak(saysTo, "Ease up! That could be half the city.", true);
                    return;
                }

                // Everyone the witness knows who fits the card, weighted by how well
                // they know them, plus the target if the witness knows them.
                var fits = new List<(Human who, float weight)>();
                float total = 0f;

                var acquaintances = saysTo.acquaintances;
                for (int i = 0; acquaintances != null && i < acquaintances.Count; i++)
                {
                    Acquaintance a = acquaintances[i];
                    if (a == null) continue;
                    Human other = null;
                    try { other = a.GetOther(saysTo); } catch { }
                    if (other == null || other.humanID == saysTo.humanID || other.isPlayer) continue;
                    bool partner = false;
                    try { partner = saysTo.partner != null && saysTo.partner.humanID == other.humanID; } catch { }
                    if (!ThumbscrewsMatch.Fits(other, target, clues, partner)) continue;
                    // The 0.05 floor keeps barely known acquaintances possible and keeps zero or
                    // negative weights out of the roll.
                    float w = Mathf.Max(0.05f, a.known);
                    fits.Add((other, w));
                    total += w;
                }
                // The target is added only if the witness has an acquaintance with them and they
                // are not already listed, so they are never weighted twice.
                if (ThumbscrewsMatch.Fits(target, target, clues, true)
                    && !fits.Exists(p => p.who.humanID == target.humanID))
                {
                    try
                    {
                        Acquaintance acq;
                        if (target.FindAcquaintanceExists(saysTo, out acq) && acq != null)
                        {
                            float w = Mathf.Max(0.05f, acq.known);
                            fits.Add((target, w));
                            total += w;
                        }
                    }
                    catch { }
                }

                if (fits.Count == 0)
                {
                    SOD.Common.Lib.Dialogs.Speak(saysTo, "I swear, I don't know anyone like that!", true);
                    return;
                }

                // Weighted pick. Example: with weights 0.5 and 1.5 and a roll of 0.7, the first
                // leaves 0.2 and the second takes it below zero, so the second is named.
                float roll = Random.Range(0f, total);
                // The last entry is the fallback in case float rounding leaves the roll just above
                // zero.
                Human named = fits[fits.Count - 1].who;
                foreach (var pick in fits)
                {
                    roll -= pick.weight;
                    if (roll <= 0f) { named = pick.who; break; }
                }

                SOD.Common.Lib.Dialogs.Speak(saysTo, $"Alright, alright! Sounds like {named.GetCitizenName()}.", false);

                // Let the witness reveal a sighting of the named person.
                try
                {
                    // The RevealSighting hook only pins during a photo click, so the pin is done
                    // separately below.
                    saysTo.RevealSighting(named, true, false, saysTo.speechController, true);
                }
                catch (System.Exception e) { Plugin.L.LogInfo("Thumbscrews sighting: " + e.Message); }

                // And pin their card to the case the player asked about.
                try { NamePin.Pin(named, Thumbscrews.AskedFor); }
                catch (System.Exception e) { Plugin.L.LogInfo("Thumbscrews name pin: " + e.Message); }
            }
            catch (System.Exception e)
            {
                Plugin.L.LogInfo("Thumbscrews: " + e);
            }
        }
    }

    // Pins a named person's card to a case board, unless it is already there.
    // Switchable through the PinNamedPerson setting.
    internal static class NamePin
    {
        internal static ConfigEntry<bool> Enabled;

        // The open case that holds the given case element, or null.
        internal static Case CaseOf(Case.CaseElement element)
        {
            if (element == null) return null;
            try
            {
                var open = CasePanelController.Instance?.activeCases;
                for (int i = 0; open != null && i < open.Count; i++)
                {
                    var elements = open[i]?.caseElements;
                    for (int j = 0; elements != null && j < elements.Count; j++)
                        if (elements[j] != null && elements[j].Pointer == element.Pointer)
                            return open[i];
                }
            }
            catch { }
            return null;
        }

        internal static void Pin(Human person, Case asked)
        {
            // A null Enabled means Register has not run, and nothing is pinned then.
            if (Enabled == null || !Enabled.Value || person == null || person.isPlayer) return;
            var panel = CasePanelController.Instance;
            var ev = person.evidenceEntry;
            if (panel == null || ev == null) return;

            // The case that was asked about if it is still open, else the active case.
            Case target = asked;
            // If the case was closed after the photo was shown, the active case is used instead.
            if (target == null || !IsOpen(panel, target)) target = panel.activeCase;
            if (target == null)
            {
                Plugin.L.LogInfo($"[THUMBSCREWS] {person.GetCitizenName()} named, no open case to pin to");
                return;
            }
            if (OnBoard(target, ev))
            {
                Plugin.L.LogInfo($"[THUMBSCREWS] {person.GetCitizenName()} named, already on {target.name}");
                return;
            }
            // Pinned under its name key, at a spot clear of the existing cards.
            panel.PinToCasePanel(target, ev, Evidence.DataKey.name, false, FreeSpot(target), false);
            Plugin.L.LogInfo($"[THUMBSCREWS] {person.GetCitizenName()} named, pinned to {target.name}");
        }

        private static bool IsOpen(CasePanelController panel, Case caseCheck)
        {
            var open = panel.activeCases;
            for (int i = 0; open != null && i < open.Count; i++)
                if (open[i] != null && open[i].Pointer == caseCheck.Pointer) return true;
            return false;
        }

        private static bool OnBoard(Case caseCheck, Evidence ev)
        {
            var elements = caseCheck.caseElements;
            for (int i = 0; elements != null && i < elements.Count; i++)
                if (elements[i] != null && elements[i].id == ev.evID) return true;
            return false;
        }

        // A spot clear of everything already pinned, searched in rings around the
        // centre of the pinned elements, so the new card doesn't cover another one.
        private static Vector2 FreeSpot(Case caseCheck)
        {
            var taken = new List<Vector2>();
            try { foreach (var element in caseCheck.caseElements) if (element != null) taken.Add(element.v); }
            catch { }
            // On an empty board the card goes at the origin.
            if (taken.Count == 0) return Vector2.zero;

            Vector2 centre = Vector2.zero;
            foreach (var v in taken) centre += v;
            centre /= taken.Count;

            const float step = 260f;
            // Searches rings 1 to 11, with ring × 8 candidates each, every 260 further out. A
            // candidate needs every card at least 260 away. Example: ring 1 tries 8 points 260
            // from the centre.
            for (int ring = 1; ring < 12; ring++)
            {
                for (int i = 0; i < ring * 8; i++)
                {
                    float angle = i * Mathf.PI * 2f / (ring * 8);
                    Vector2 candidate = centre + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * step * ring;
                    bool free = true;
                    foreach (var v in taken)
                        if (Vector2.Distance(v, candidate) < step) { free = false; break; }
                    if (free) return candidate;
                }
            }
            // When every ring is crowded, the card goes one step right of the centre, even if it
            // overlaps another card.
            return centre + new Vector2(step, 0f);
        }
    }
}
