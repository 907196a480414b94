using System.Collections.Generic;
using HarmonyLib;

namespace SoDDiskPack;

/// <summary>
/// Settings for throwing a dragged body, and whether a body is being dragged with throwing on.
/// </summary>
internal static class DeadliftThrowSettings
{
    internal static BepInEx.Configuration.ConfigEntry<float> Speed;
    internal static BepInEx.Configuration.ConfigEntry<float> Lift;
    internal static BepInEx.Configuration.ConfigEntry<string> Action;

    /// <summary>Binds the throw settings.</summary>
    internal static void Bind(BepInEx.Configuration.ConfigFile cfg)
    {
        Speed = cfg.Bind("Deadlift", "ThrowSpeed", 7f, "How fast a thrown body leaves your hands, in metres per second, before throwing power is added. 0 = no throwing.");
        Lift = cfg.Bind("Deadlift", "ThrowLift", 0.25f, "How much the throw goes upwards on top of where you look (0 = straight along your view).");
        Action = cfg.Bind("Deadlift", "ThrowButton", "Secondary", "The game action that throws while you drag a body. Secondary is Y (Triangle) on a controller and the right mouse button.");
    }

    /// <summary>True while a body is being dragged and throwing is on.</summary>
    internal static bool Dragging(out RigidbodyDragObject drag)
    {
        drag = null;
        // A negative level or a speed of 0 turns throwing off.
        if (NewDisks.DeadliftLevel < 0 || Speed.Value <= 0f) return false;
        drag = InteractionController.Instance?.currentlyDragging;
        // Only an active drag of something with a human AI counts as carrying a body.
        return drag != null && drag.dragIsActive && drag.ai != null && drag.ai.human != null;
    }
}

/// <summary>
/// Shows the Throw prompt while a body is being carried.
/// </summary>
[HarmonyPatch]
internal static class DeadliftPrompt
{
    /// <summary>Set when the Throw prompt has been pressed.</summary>
    internal static bool Requested;

    internal const string Name = "Throw";

    private static readonly List<(Interactable.InteractableCurrentAction cell, InteractablePreset.InteractionAction orig)> touched = new();
    private static readonly Dictionary<System.IntPtr, InteractablePreset.InteractionAction> copies = new();
    private static readonly HashSet<System.IntPtr> toldKo = new();

    /// <summary>Puts the Throw prompt on the Secondary key while a body is dragged.</summary>
    [HarmonyPatch(typeof(Interactable), nameof(Interactable.UpdateCurrentActions))]
    [HarmonyPostfix]
    private static void Current(Interactable __instance)
    {
        try
        {
            // When nothing is carried, any swapped prompts go back before the knocked-out Drag is
            // offered.
            if (!DeadliftThrowSettings.Dragging(out _)) { Restore(); KnockedOutDrag(__instance); return; }
            var ca = __instance.currentActions;
            if (ca == null || !ca.ContainsKey(InteractablePreset.InteractionKey.Secondary)) return;
            var cell = ca[InteractablePreset.InteractionKey.Secondary];
            var ia = cell?.currentAction;
            // A cell already showing Throw holds a copy; copying it again would nest copies.
            if (ia == null || ia.interactionName == Name) return;
            // Copies are keyed by the original action's pointer, so each base action is copied
            // once and reused.
            if (!copies.TryGetValue(ia.Pointer, out var copy)) copies[ia.Pointer] = copy = Copy(ia);
            // The original is kept so Restore can put it back.
            touched.Add((cell, ia));
            cell.currentAction = copy;
            cell.display = true;
            cell.enabled = true;
        }
        catch { }
    }

    /// <summary>Offer a knocked out, ragdolled actor's Drag action on its key.</summary>
    private static void KnockedOutDrag(Interactable it)
    {
        if (NewDisks.DeadliftLevel < 0 || DeadliftThrowSettings.Speed.Value <= 0f) return;
        var human = it.isActor?.TryCast<Human>();
        // Only a living human who is both knocked out and ragdolled gets the Drag offer.
        if (human == null || human.isDead || human.ai == null || !human.ai.ko || !human.ai.isRagdoll) return;
        var ca = it.currentActions;
        if (ca == null || it.preset == null) return;
        InteractablePreset.InteractionAction drag = null;
        foreach (var a in it.preset.GetActions(0))
            if (a != null && a.interactionName == "Drag") { drag = a; break; }

        // Told once per body: this patch runs on every interactable.
        bool told = toldKo.Add(human.Pointer);
        if (drag == null) { if (told) Plugin.L.LogInfo($"[DEADLIFT] {human.GetCitizenName()} is knocked out, but has no Drag action"); return; }
        var key = drag.GetInteractionKey();
        if (ca.ContainsKey(key))
        {
            var cell = ca[key];
            if (cell?.currentAction != null && cell.currentAction.interactionName == "Drag") { cell.display = true; cell.enabled = true; return; }
            // A visible, enabled action on that key is left alone; a hidden or disabled one is
            // replaced.
            if (cell?.currentAction != null && cell.display && cell.enabled)   // somebody else has the button, and is showing it
            {
                if (told) Plugin.L.LogInfo($"[DEADLIFT] {human.GetCitizenName()} is knocked out; the drag button ({key}) is taken by '{cell.currentAction.interactionName}'");
                return;
            }
            if (cell == null) { cell = new Interactable.InteractableCurrentAction(); ca[key] = cell; }
            cell.currentAction = drag;
            cell.display = true;
            cell.enabled = true;
        }
        else
            ca.Add(key, new Interactable.InteractableCurrentAction { currentAction = drag, display = true, enabled = true });
        if (told) Plugin.L.LogInfo($"[DEADLIFT] {human.GetCitizenName()} is knocked out: Drag offered on {key}");
    }

    /// <summary>The base game action under the Throw name, with no switch states and available while illegal.</summary>
    private static InteractablePreset.InteractionAction Copy(InteractablePreset.InteractionAction src) => new()
    {
        interactionName = Name,
        action = src.action,
        useDefaultKeySetting = src.useDefaultKeySetting,
        keyOverride = src.keyOverride,
        onlyActiveIf = src.onlyActiveIf,
        effectSwitchStates = new(),
        availableWhileLockedIn = src.availableWhileLockedIn,
        availableWhileIllegal = true,
        availableWhileWitnessesToIllegal = true,
        specialCase = src.specialCase
    };

    internal static void Restore()
    {
        if (touched.Count == 0) return;
        foreach (var (cell, orig) in touched)
        {
            // Only cells still holding the Throw copy are reset; a cell the game has refilled
            // keeps its new action.
            try { if (cell != null && cell.currentAction != null && cell.currentAction.interactionName == Name) cell.currentAction = orig; }
            catch { }
        }
        touched.Clear();
    }

    /// <summary>Turns a press of the Throw prompt into a throw request instead of the game action.</summary>
    [HarmonyPatch(typeof(Interactable), nameof(Interactable.OnInteraction),
        new System.Type[] { typeof(InteractablePreset.InteractionAction), typeof(Actor), typeof(bool), typeof(float) })]
    [HarmonyPrefix]
    private static bool Pressed(Interactable __instance, InteractablePreset.InteractionAction action)
    {
        try
        {
            // Any other action, or a press after the drag has ended, goes to the game as usual.
            if (action == null || action.interactionName != Name || !DeadliftThrowSettings.Dragging(out _)) return true;
            Requested = true;
            // Returning false skips the game's handler, so the underlying Secondary action does
            // not run.
            return false;
        }
        catch { return true; }
    }
}
