using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;

namespace SoDDiskPack
{
    // Offers "Throw" on the secondary action while a body is dragged, and turns choosing it into a
    // throw request.
    //
    // Whatever an interactable offers on the secondary key is swapped for a copy labelled "Throw";
    // the original is put back as soon as no body is dragged any more.  Choosing the copy does not
    // run the game's interaction, it only sets Requested.
    [HarmonyPatch]
    internal static class DeadliftPrompt
    {
        internal static bool Requested;

        internal const string Name = "Throw";

        [HarmonyPatch(typeof(Interactable), "UpdateCurrentActions")]
        [HarmonyPostfix]
        private static void Current(Interactable __instance)
        {
            try
            {
                // Once no body is dragged, the next action update puts every swapped action back.
                if (!DeadliftThrowSettings.Dragging(out RigidbodyDragObject drag))
                {
                    Restore();
                    return;
                }
                var actions = __instance.currentActions;
                if (actions == null || !actions.ContainsKey(InteractablePreset.InteractionKey.secondary))
                {
                    return;
                }
                Interactable.InteractableCurrentAction current = actions[InteractablePreset.InteractionKey.secondary];
                InteractablePreset.InteractionAction original = current?.currentAction;
                // An action that already carries the throw label is the copy itself and is not
                // wrapped again.
                if (original == null || original.interactionName == Name)
                {
                    return;
                }
                // One copy is kept for each original and reused, so repeated updates never build
                // new actions.
                if (!copies.TryGetValue(original.Pointer, out InteractablePreset.InteractionAction copy))
                {
                    copy = Copy(original);
                    copies[original.Pointer] = copy;
                }
                // The pair is recorded before the swap so Restore can put the original back.
                touched.Add((current, original));
                current.currentAction = copy;
                current.display = true;
                current.enabled = true;
            }
            catch
            {
            }
        }

        // The same action under the throw label, allowed even where the original would be illegal
        // or witnessed, and without switch state effects.
        private static InteractablePreset.InteractionAction Copy(InteractablePreset.InteractionAction src)
        {
            return new InteractablePreset.InteractionAction
            {
                interactionName = Name,
                action = src.action,
                useDefaultKeySetting = src.useDefaultKeySetting,
                keyOverride = src.keyOverride,
                onlyActiveIf = src.onlyActiveIf,
                effectSwitchStates = new Il2CppSystem.Collections.Generic.List<InteractablePreset.SwitchState>(),
                availableWhileLockedIn = src.availableWhileLockedIn,
                availableWhileIllegal = true,
                availableWhileWitnessesToIllegal = true,
                specialCase = src.specialCase
            };
        }

        // Puts every replaced action back that still shows the throw label.
        internal static void Restore()
        {
            if (touched.Count == 0)
            {
                return;
            }
            foreach (var (current, original) in touched)
            {
                try
                {
                    // A slot that shows something other than the throw label has been set by the
                    // game since the swap and is left as it is.
                    if (current != null && current.currentAction != null && current.currentAction.interactionName == Name)
                    {
                        current.currentAction = original;
                    }
                }
                catch
                {
                }
            }
            touched.Clear();
        }

        [HarmonyPatch(typeof(Interactable), "OnInteraction",
            new Type[] { typeof(InteractablePreset.InteractionAction), typeof(Actor), typeof(bool), typeof(float) })]
        [HarmonyPrefix]
        private static bool Pressed(Interactable __instance, InteractablePreset.InteractionAction action)
        {
            try
            {
                if (action == null || action.interactionName != Name || !DeadliftThrowSettings.Dragging(out RigidbodyDragObject drag))
                {
                    // Returning true lets the game run its normal interaction for every action
                    // other than an active throw.
                    return true;
                }
                Requested = true;
                // Returning false skips the game's interaction; only the request flag is set.
                return false;
            }
            catch
            {
                return true;
            }
        }

        // Each replaced current action with the action it showed before.

        private static readonly List<(Interactable.InteractableCurrentAction, InteractablePreset.InteractionAction)>
            touched = new List<(Interactable.InteractableCurrentAction, InteractablePreset.InteractionAction)>();

        // The throw copy of each original action, keyed by the original's native pointer.

        private static readonly Dictionary<IntPtr, InteractablePreset.InteractionAction> copies =
            new Dictionary<IntPtr, InteractablePreset.InteractionAction>();
    }
}
