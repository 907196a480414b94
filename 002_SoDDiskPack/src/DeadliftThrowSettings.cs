using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace SoDDiskPack
{
    // Settings for throwing a dragged body.
    internal static class DeadliftThrowSettings
    {
        internal static ConfigEntry<float> Speed;
        internal static ConfigEntry<float> Lift;
        internal static ConfigEntry<string> Action;

        internal static void Bind(ConfigFile cfg)
        {
            // A speed of 0 or below makes Dragging return false, which turns off both the prompt
            // and the throw.
            Speed = cfg.Bind("Deadlift", "ThrowSpeed", 7f,
                "How fast a thrown body leaves your hands, in metres per second, before throwing power is added. " +
                "0 = no throwing.");
            Lift = cfg.Bind("Deadlift", "ThrowLift", 0.25f,
                "How much the throw goes upwards on top of where you look (0 = straight along your view).");
            Action = cfg.Bind("Deadlift", "ThrowButton", "Secondary",
                "The game action that throws while you drag a body. Secondary is Y (Triangle) on a " +
                "controller and the right mouse button.");
        }

        // True while the Deadlift disk is worn, throwing is switched on and a citizen's body is
        // being dragged; the drag is handed back.
        internal static bool Dragging(out RigidbodyDragObject drag)
        {
            drag = null;
            // A DeadliftLevel below zero is treated as the disk not being worn.
            if (NewDisks.DeadliftLevel < 0 || Speed.Value <= 0f)
            {
                return false;
            }
            drag = InteractionController.Instance?.currentlyDragging;
            // Only a body with an ai and a human counts, so dragging other rigidbodies never
            // offers a throw.
            return drag != null && drag.dragIsActive && drag.ai != null && drag.ai.human != null;
        }
    }
}
