using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;

namespace SoDDiskPack
{
    // Deadlift: throwing a dragged body. Everything is logged so that the outcome can be
    // read from the log.
    public class DeadliftThrow : MonoBehaviour
    {
        private bool wasDragging;
        private Rigidbody[] flying;
        private Vector3 velocity;
        private int framesLeft;
        private Rigidbody watched;
        private string watchedName = "";
        private float watchUntil;
        private float stillSince;
        private Rigidbody[] watchedParts;       // every body part of the watched body
        private bool watchedDead;

        /// <summary>
        /// Il2CppInterop creates injected components through this pointer constructor, so the
        /// component cannot be created without it.
        /// </summary>
        public DeadliftThrow(System.IntPtr p) : base(p) { }

        // Set when the watch was started by letting go of a drag.
        private bool watchedDrop;

        private bool dragReported;
        private Human dragWho;
        private Rigidbody dragHeld;
        private int actionId = -2;
        private float farSince = -1f;   // when the dragged body was first seen far from the player
        private bool anyWasDragging;

        private void Update()
        {
            try
            {
                // Any drag, with or without the disk: who is dragged and the part held are kept
                // so a drag that ends without a throw can be watched.
                RigidbodyDragObject any = InteractionController.Instance?.currentlyDragging;
                bool anyDragging = any != null && any.dragIsActive;
                if (anyDragging)
                {
                    if (!anyWasDragging)
                    {
                        dragReported = false;
                        farSince = -1f;
                    }
                    if (any.ai != null && any.ai.human != null)
                    {
                        dragWho = any.ai.human;
                    }
                    dragHeld = any.targetRigidbody;
                    DragWatch(any);
                }
                else if (anyWasDragging)
                {
                    LetGo();
                }
                anyWasDragging = anyDragging;

                // A press is read once, whether or not it throws.
                bool pressed = DeadliftPrompt.Requested || ButtonDown();
                DeadliftPrompt.Requested = false;
                bool dragging = DeadliftThrowSettings.Dragging(out RigidbodyDragObject drag);
                // A press in the frame the drag began does not throw.
                if (dragging && wasDragging && pressed)
                {
                    Throw(drag);
                    dragging = false;
                    anyWasDragging = false;
                }
                wasDragging = dragging;
            }
            catch (System.Exception e)
            {
                Plugin.L.LogInfo("[DEADLIFT] throw: " + e.Message);
            }
            Watch();
        }

        // The thrown body keeps its velocity for a few physics frames while the ragdoll relaxes.
        private void FixedUpdate()
        {
            if (framesLeft <= 0)
            {
                return;
            }
            framesLeft--;
            foreach (Rigidbody rb in flying)
            {
                if (rb != null && !rb.isKinematic)
                {
                    rb.velocity = velocity;
                }
            }
        }

        // The ThrowButton action, its id looked up once: -2 not looked up yet, -1 no such action.
        private bool ButtonDown()
        {
            InputController input = InputController.Instance;
            if (input == null)
            {
                return false;
            }
            if (actionId == -2)
            {
                actionId = input.GetActionId(DeadliftThrowSettings.Action.Value);
            }
            return actionId >= 0 && input.GetButtonDown(actionId);
        }

        // Ends the drag and sends every loose part along the view, lifted by ThrowLift, at
        // ThrowSpeed plus the game's throwing power; then watches where the body comes to rest.
        private void Throw(RigidbodyDragObject drag)
        {
            Human who = drag.ai.human;
            Transform view = Camera.main != null ? Camera.main.transform : Player.Instance.transform;
            float power = UpgradeEffectController.Instance != null
                ? UpgradeEffectController.Instance.GetUpgradeEffect(SyncDiskPreset.Effect.throwingPower) : 0f;
            float speed = DeadliftThrowSettings.Speed.Value + power;
            velocity = (view.forward + Vector3.up * DeadliftThrowSettings.Lift.Value).normalized * speed;
            Rigidbody held = drag.targetRigidbody;
            drag.CancelDrag();
            flying = who.GetComponentsInChildren<Rigidbody>();
            framesLeft = 3;
            // The throw is not a let go.
            dragWho = null;
            dragHeld = null;
            watched = held != null ? held : (flying.Length > 0 ? flying[0] : null);
            watchedParts = flying;
            watchedName = who.GetCitizenName();
            watchedDead = who.isDead;
            watchUntil = Time.time + 10f;
            stillSince = -1f;
            watchedDrop = false;
            Plugin.L.LogInfo("[DEADLIFT] threw " + watchedName + " at " + speed.ToString("0.0") + " m/s along " + velocity.normalized
                             + " (" + flying.Length + " body parts)");
        }

        // Starts watching the body of the citizen whose drag just ended, for
        // up to 10 seconds.
        private void LetGo()
        {
            Human who = dragWho;
            Rigidbody held = dragHeld;
            // Both are cleared before anything else, so one drag end starts at most one watch,
            // even when the lines below throw.
            dragWho = null;
            dragHeld = null;
            if (who == null)
            {
                return;
            }
            try
            {
                Il2CppArrayBase<Rigidbody> parts = who.GetComponentsInChildren<Rigidbody>();
                // The part held during the drag is preferred, and the first rigidbody found stands
                // in without one. With no rigidbody at all, no watch starts.
                watched = held != null ? held : (parts.Length > 0 ? parts[0] : null);
                if (watched == null)
                {
                    return;
                }
                watchedParts = parts;
                watchedName = who.GetCitizenName();
                watchedDead = false;
                // This is read on its own, so a failing read leaves the body treated as alive and
                // the watch still starts.
                try { watchedDead = who.isDead; } catch { }
                watchUntil = Time.time + 10f;
                stillSince = -1f;
                watchedDrop = true;
                // This is the height at let go, and Watch subtracts the resting height from it. A
                // body let go at 5.2 that rests at 3.9 gives 1.3 m, which is logged.
                droppedFromY = watched.position.y;
            }
            catch (System.Exception e)
            {
                Plugin.L.LogInfo("[DEADLIFT] let go: " + e.Message);
            }
        }

        // Waits until the watched body has been at rest for a second, then
        // checks whether it stands on something flat. A body let go after a
        // drag that settled at least 1 m lower, or that rests in mid air, is
        // logged; in mid air it is also freed.
        private float droppedFromY;
        private void Watch()
        {
            // After 10 s the watch ends whether or not the body has settled.
            if (watched == null || Time.time > watchUntil)
            {
                if (watched != null && watchedDrop)
                {
                    Plugin.L.LogInfo("[DEADLIFT] " + watchedName
                                     + " let go after a drag was still moving after 10 s, at " + watched.position);
                }
                watched = null;
                return;
            }
            if (framesLeft > 0)
            {
                return;   // still flying
            }
            // Any speed over 0.3 m/s restarts the count, so the second at rest must be unbroken.
            if (watched.velocity.magnitude > 0.3f)
            {
                stillSince = -1f;   // still moving along the floor
                return;
            }
            // The first slow frame only starts the clock.
            if (stillSince < 0f)
            {
                stillSince = Time.time;
                return;
            }
            if (Time.time - stillSince < 1f)
            {
                return;
            }
            // At rest: is there something flat right below it.
            Vector3 at = watched.position;
            // Cleared before the test, so each watch is judged once and every path below ends it.
            watched = null;
            // Looks 1.2 m down from the body's position, and a hit sloped 30 degrees or more
            // counts as no ground.
            bool stands = Physics.Raycast(at, Vector3.down, out RaycastHit hit, 1.2f)
                          && hit.collider != null
                          && Vector3.Angle(hit.normal, Vector3.up) < 30f;
            if (watchedDrop)
            {
                // A body that stands on something less than 1 m below where
                // it was let go is left alone.
                float dropped = droppedFromY - at.y;
                // A body that settled higher than it was let go gives a negative drop and is also
                // left alone when it stands.
                if (stands && dropped < 1f)
                {
                    return;
                }
                Plugin.L.LogInfo("[DEADLIFT] " + watchedName + " let go after a drag settled " + dropped.ToString("0.0")
                                 + " m lower, " + (stands ? "on something flat" : "in mid air") + "; " + Below(at));
                Caught(at, watchedName + " let go after a drag");
                if (!stands)
                {
                    Free(at, watchedParts, watchedDead);
                }
                return;
            }
            // Watches not started by a let go only act on a body in mid air.
            if (stands)
            {
                return;   // came to rest on something, not mid air
            }
            Caught(at, watchedName + " stopped in mid air");
            Free(at, watchedParts, watchedDead);
        }

        // What is under a point, named from the GameObject names of up to four
        // static colliders, with their layer and slope.
        private static string Below(Vector3 at)
        {
            try
            {
                Il2CppStructArray<RaycastHit> all = Physics.RaycastAll(at + Vector3.up * 0.3f, Vector3.down, 60f);
                List<RaycastHit> hits = new List<RaycastHit>();
                for (int i = 0; all != null && i < all.Length; i++)
                {
                    hits.Add(all[i]);
                }
                if (hits.Count == 0)
                {
                    return "nothing below for 60 m";
                }
                hits.Sort((x, y) => x.distance.CompareTo(y.distance));
                List<string> took = new List<string>();
                foreach (RaycastHit hit in hits)
                {
                    // Skip anything with a rigidbody, such as the body's own parts
                    if (hit.collider == null || hit.collider.attachedRigidbody != null)
                    {
                        continue;
                    }
                    Transform t = hit.collider.transform;
                    string who = (t.parent != null ? t.parent.name + "/" : "") + t.name;
                    took.Add((hit.distance - 0.3f).ToString("0.0") + " m " + who + " [" + LayerMask.LayerToName(hit.collider.gameObject.layer)
                             + (hit.collider.isTrigger ? ", trigger" : "") + ", slope " + Vector3.Angle(hit.normal, Vector3.up).ToString("0") + "]");
                    if (took.Count >= 4)
                    {
                        break;   // the floor it was left on, not the building standing on it
                    }
                }
                // If every hit had a rigidbody, the list is empty and only "below: " is logged.
                return "below: " + string.Join("; ", took);
            }
            catch (System.Exception e)
            {
                return "below: " + e.Message;
            }
        }

        // A body left in mid air: every body part stops colliding with the
        // static, solid colliders on the Interactables layer around it, so it
        // can fall. A dead body's non-kinematic parts are also woken and
        // pushed down.
        private static void Free(Vector3 at, Rigidbody[] parts, bool dead)
        {
            if (parts == null || parts.Length == 0)
            {
                return;
            }
            int taken = 0;
            try
            {
                // NameToLayer gives -1 for an unknown layer name, and no collider is on that
                // layer, so nothing would be freed.
                int interactables = LayerMask.NameToLayer("Interactables");
                foreach (Collider c in Physics.OverlapSphere(at, 0.8f))
                {
                    if (c == null || c.isTrigger || c.attachedRigidbody != null || c.gameObject.layer != interactables)
                    {
                        continue;
                    }
                    foreach (Rigidbody p in parts)
                    {
                        if (p == null)
                        {
                            continue;
                        }
                        // Every collider on a part ignores the object, and taken counts objects,
                        // not collider pairs.
                        foreach (Collider mine in p.GetComponents<Collider>())
                        {
                            if (mine != null)
                            {
                                Physics.IgnoreCollision(mine, c, true);
                            }
                        }
                    }
                    taken++;
                }
                // With nothing around to ignore, there is no push and no log.
                if (taken == 0)
                {
                    return;
                }
                // Only a dead body is pushed, while a knocked-out citizen only has its collisions
                // lifted. Kinematic parts keep their motion.
                if (dead)
                {
                    foreach (Rigidbody p in parts)
                    {
                        if (p != null && !p.isKinematic)
                        {
                            p.WakeUp();
                            p.velocity = Vector3.down * 1.5f;
                        }
                    }
                }
                Plugin.L.LogInfo("[DEADLIFT] freed the "
                                 + (dead ? "body" : "knocked-out citizen") + " from " + taken + " object(s)"
                                 + (dead ? ", pushed down" : ", no push"));
            }
            catch (System.Exception e)
            {
                Plugin.L.LogInfo("[DEADLIFT] free: " + e.Message);
            }
        }

        // Reports, once, a dragged body that has stayed at least 2.5 m from
        // the player for a second.
        private void DragWatch(RigidbodyDragObject drag)
        {
            Rigidbody target = drag.targetRigidbody;
            Player player = Player.Instance;
            // Once dragReported is set, this returns at once without measuring.
            if (target == null || player == null || dragReported)
            {
                return;
            }
            float dist = Vector3.Distance(target.position, player.transform.position);
            // Coming back within 2.5 m restarts the one-second count.
            if (dist < 2.5f)
            {
                farSince = -1f;
                return;
            }
            if (farSince < 0f)
            {
                farSince = Time.time;
                return;
            }
            if (Time.time - farSince < 1f)
            {
                return;
            }
            dragReported = true;
            Caught(target.position, drag.ai.human.GetCitizenName() + " stuck while dragged");
        }

        // Logs up to 12 static colliders around a point, with their parents,
        // layer and whether they are triggers.
        private static void Caught(Vector3 at, string what)
        {
            List<string> who = new List<string>();
            // Unlike Below, triggers are listed too, and names carry up to two parent levels, as
            // grandparent/parent/name.
            foreach (Collider c in Physics.OverlapSphere(at, 0.7f))
            {
                if (c == null || c.attachedRigidbody != null)
                {
                    continue;
                }
                Transform t = c.transform;
                string name = t.name;
                if (t.parent != null)
                {
                    name = t.parent.name + "/" + name;
                }
                if (t.parent != null && t.parent.parent != null)
                {
                    name = t.parent.parent.name + "/" + name;
                }
                who.Add(name + " [" + LayerMask.LayerToName(c.gameObject.layer) + (c.isTrigger ? ", trigger" : "") + "]");
                if (who.Count >= 12)
                {
                    break;
                }
            }
            Plugin.L.LogInfo("[DEADLIFT] " + what + " at " + at + "; caught on: " + string.Join("; ", who));
        }
    }
}
