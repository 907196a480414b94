using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace SoDDiskPack
{
    /// <summary>
    /// While a body is being dragged, a constant up-force is added each FixedUpdate
    /// to every rigidbody of that body except the part the player grabbed. That part
    /// is left to the game's own drag, so it still follows the cursor. The trailing
    /// parts then weigh only the configured share of their normal weight.
    ///
    /// The body's colliders are also given a frictionless material while it is held,
    /// so they slide over edges instead of catching on them. Their original materials
    /// are put back when the body is let go.
    /// </summary>
    public class EasyDrag : MonoBehaviour
    {
        internal static ConfigEntry<bool> On;
        internal static ConfigEntry<float> Weight;
        private static PhysicMaterial slick;

        private Human who;
        private Rigidbody held;
        private readonly List<Rigidbody> parts = new List<Rigidbody>();
        private readonly List<(Collider, PhysicMaterial)> mats = new List<(Collider, PhysicMaterial)>();
        private int errors;

        public EasyDrag(System.IntPtr ptr) : base(ptr) { }

        internal static void Bind(ConfigFile cfg)
        {
            On = cfg.Bind("EasyDrag", "Enabled", true,
                "Dragged bodies slide over stairs and door sills instead of snagging on them. " +
                "Works with or without the Deadlift disk.");
            Weight = cfg.Bind("EasyDrag", "Weight", 0.4f,
                "How heavy the trailing parts of a dragged body feel, as a share of their normal weight " +
                "(1 = the game's own drag, 0 = weightless).");
        }

        private void FixedUpdate()
        {
            // Only the first five errors are logged. Release then puts the original materials
            // back, so a failure never leaves the body slick.
            try { Step(); }
            catch (System.Exception e)
            {
                if (errors++ < 5) Plugin.L.LogWarning("[EASYDRAG] " + e.Message);
                Release();
            }
        }

        private void Step()
        {
            var drag = InteractionController.Instance?.currentlyDragging;
            // If the setting is off or the drag has ended, the last body is let go and its
            // materials are restored.
            if (!On.Value || drag == null || !drag.dragIsActive || drag.ai == null || drag.ai.human == null)
            {
                if (who != null) Release();
                return;
            }

            var h = drag.ai.human;
            // Bodies are compared by native pointer, so two wrappers of the same human count as
            // one body.
            if (who == null || who.Pointer != h.Pointer)
            {
                // Switching bodies restores the old body's materials before the new body is made
                // slick.
                Release();
                Grab(h);
            }
            // This is refreshed every step because the grabbed part can change during a drag.
            held = drag.targetRigidbody;

            // Weight 0.4 gives unload 0.6. Weight 1 or more gives 0, which adds no force.
            var unload = 1f - Mathf.Clamp01(Weight.Value);
            if (unload <= 0f) return;

            // With gravity (0, -9.81, 0) and unload 0.6, the lift is (0, 5.886, 0), leaving 3.924
            // down, or 40%.
            var lift = -Physics.gravity * unload; // ForceMode.Acceleration, ignores mass
            foreach (var r in parts)
                if (r != null && !r.isKinematic && (held == null || r.Pointer != held.Pointer))
                    r.AddForce(lift, ForceMode.Acceleration);
        }

        private void Grab(Human h)
        {
            who = h;
            // One material is created once and shared by every dragged body.
            if (slick == null)
            {
                // With Minimum combine the lower friction of the two surfaces is used, so contact
                // stays frictionless.
                slick = new PhysicMaterial("cbx-slide")
                {
                    dynamicFriction = 0f, staticFriction = 0f,
                    frictionCombine = PhysicMaterialCombine.Minimum, bounciness = 0f
                };
                slick.hideFlags = HideFlags.HideAndDontSave;
            }

            foreach (var r in h.GetComponentsInChildren<Rigidbody>())
                if (r != null) parts.Add(r);
            foreach (var c in h.GetComponentsInChildren<Collider>())
                if (c != null && !c.isTrigger && c.attachedRigidbody != null)
                {
                    // The original material, which may be null, is stored before the swap.
                    mats.Add((c, c.sharedMaterial));
                    c.sharedMaterial = slick;
                }
            Plugin.L.LogInfo($"[EASYDRAG] dragging {h.GetCitizenName()}: {parts.Count} parts, {mats.Count} colliders made slick");
        }

        private void Release()
        {
            foreach (var (c, m) in mats)
                try { if (c != null) c.sharedMaterial = m; } catch { }
            if (who != null) Plugin.L.LogInfo($"[EASYDRAG] let go of {SafeName(who)}");
            mats.Clear();
            parts.Clear();
            who = null;
            held = null;
        }

        private static string SafeName(Human h)
        {
            // A destroyed body can throw here.
            try { return h.GetCitizenName(); } catch { return "a body"; }
        }
    }
}
