using System;
using System.Collections.Generic;
using UnityEngine;

namespace SoDDiskPack
{
    // Throws the dragged body, and logs what a thrown or dragged body got caught on when it comes
    // to rest in mid air or falls behind while dragged.
    public class DeadliftThrow : MonoBehaviour
    {
        private bool wasDragging;
        private Rigidbody[] flying;
        private Vector3 velocity;
        private int framesLeft;
        private Rigidbody watched;
        private float watchUntil;
        private float stillSince;
        private bool dragReported;
        /// <summary>
        /// -2 is the starting value for actionId.
        /// </summary>
        private int actionId = -2;
        private string watchedName = "";
        private float farSince = -1f;

        public DeadliftThrow(IntPtr ptr) : base(ptr)
        {
        }

        // Reports a thrown body that has stayed still for a second without ground beneath it.
        private void Watch()
        {
            if (watched == null || Time.time > watchUntil)
            {
                watched = null;
                return;
            }
            // The check waits until framesLeft has run down before any stillness counts.
            if (framesLeft > 0)
            {
                return;
            }
            // Speeds above 0.3 m/s count as moving and restart the stillness timer.
            if (watched.velocity.magnitude > 0.3f)
            {
                stillSince = -1f;
                return;
            }
            if (stillSince < 0f)
            {
                stillSince = Time.time;
                return;
            }
            if (Time.time - stillSince < 1f)
            {
                return;
            }

            Vector3 at = watched.position;
            // Cleared before the check so each throw is reported at most once.
            watched = null;
            // Ground means a surface within 1.2 m below whose slope is less than 30 degrees; a
            // body resting on that is not reported.
            if (Physics.Raycast(at, Vector3.down, out RaycastHit hit, 1.2f)
                && hit.collider != null
                && Vector3.Angle(hit.normal, Vector3.up) < 30f)
            {
                return;
            }
            Caught(at, watchedName + " stopped in mid air");
        }

        // Reports, once per drag, a dragged body that has stayed more than 2.5 m from the player
        // for a second.
        private void DragWatch(RigidbodyDragObject drag)
        {
            Rigidbody body = drag.targetRigidbody;
            Player player = Player.Instance;
            // dragReported limits the report to one per drag.
            if (body == null || player == null || dragReported)
            {
                return;
            }
            if (Vector3.Distance(body.position, player.transform.position) < 2.5f)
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
            Caught(body.position, drag.ai.human.GetCitizenName() + " stuck while dragged");
        }

        // Logs up to twelve static colliders near the point, with their parents, layer and whether
        // they are triggers.
        private static void Caught(Vector3 at, string what)
        {
            var hits = Physics.OverlapSphere(at, 0.7f);
            var names = new List<string>();
            foreach (Collider collider in hits)
            {
                // Colliders on rigidbodies, including the body's own parts, are skipped so only
                // static geometry is listed.
                if (collider == null || collider.attachedRigidbody != null)
                {
                    continue;
                }
                Transform t = collider.transform;
                string name = t.name;
                if (t.parent != null)
                {
                    // Up to two parent names are prefixed, giving for example "Room/Desk/Top".
                    name = t.parent.name + "/" + name;
                }
                if (t.parent != null && t.parent.parent != null)
                {
                    name = t.parent.parent.name + "/" + name;
                }
                names.Add(name + " [" + LayerMask.LayerToName(collider.gameObject.layer) + (collider.isTrigger ? ", trigger" : "") + "]");
                if (names.Count >= 12)
                {
                    break;
                }
            }
            Plugin.L.LogInfo($"[DEADLIFT] {what} at {at}; caught on: {string.Join("; ", names)}");
        }
    }
}
