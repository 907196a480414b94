using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace SoDDiskPack;

/// <summary>
/// An inventory with more normal slots than the game's twelve.
///
/// The slots above twelve are taken off the list while the game works with it and put back
/// afterwards, and the panel is scaled so the extra slots fit.
/// </summary>
internal static class BigInventory
{
    /// <summary>
    /// Normal slots past this count are held aside while the game works with the slot list.
    /// </summary>
    internal const int GameMax = 12;
    internal const int Max = 18;

    private static int target;
    private static Vector3? baseScale;
    private static Vector2? baseSize;

    private static bool IsNormal(FirstPersonItemController.InventorySlot s) =>
        s != null && s.isStatic == FirstPersonItemController.InventorySlot.StaticSlot.Normal;

    /// <summary>
    /// Keep the first twelve normal slots on the list and give back the ones taken off above them.
    /// </summary>
    internal static List<FirstPersonItemController.InventorySlot> HoldAside(FirstPersonItemController fpc, int size)
    {
        // Remembered for Restore, which pads or trims the normal slots to this count.
        target = size;
        List<FirstPersonItemController.InventorySlot> taken = new();
        var slots = fpc.slots;
        int normal = 0;
        for (int i = 0; i < slots.Count; i++)
        {
            var s = slots[i];
            if (!IsNormal(s)) continue;
            // Non-normal slots never count and stay on the list where they are.
            if (++normal <= GameMax) continue;
            taken.Add(s);
            // Stepping i back keeps the slot that moves into this index from being skipped.
            slots.RemoveAt(i--);
        }
        return taken;
    }

    internal static void Restore(FirstPersonItemController fpc, List<FirstPersonItemController.InventorySlot> held)
    {
        try
        {
            var slots = fpc.slots;
            if (held != null)
            {
                // Held slots go back at the end, after any non-normal slots.
                foreach (var s in held) slots.Add(s);
                int normal = 0;
                for (int j = 0; j < slots.Count; j++) if (IsNormal(slots[j])) normal++;

                // Padding slots are empty (interactableID -1) and get their tiles in the reindex
                // loop below.
                for (; normal < target; normal++)
                    slots.Add(new FirstPersonItemController.InventorySlot { interactableID = -1 });

                // Trimming first drops empty normal slots from the front, so slots holding items
                // survive.
                for (int j = 0; j < slots.Count && normal > target; j++)
                {
                    var s = slots[j];
                    if (!IsNormal(s) || s.interactableID >= 0) continue;
                    if (s.spawnedSegment != null) UnityEngine.Object.Destroy(s.spawnedSegment.gameObject);
                    slots.RemoveAt(j--);
                    normal--;
                }

                // Only if that was not enough are slots dropped from the end, their items emptied
                // first.
                for (int j = slots.Count - 1; j >= 0 && normal > target; j--)
                {
                    var s = slots[j];
                    if (!IsNormal(s)) continue;
                    if (s.interactableID >= 0) fpc.EmptySlot(s, false, false, true, true);
                    if (s.spawnedSegment != null) UnityEngine.Object.Destroy(s.spawnedSegment.gameObject);
                    slots.RemoveAt(j);
                    normal--;
                }

                var bio = BioScreenController.Instance;
                for (int j = 0; j < slots.Count; j++)
                {
                    var s = slots[j];
                    // The index must match the list position after the inserts and removals above.
                    s.index = j;
                    if (s.spawnedSegment == null && bio != null)
                    {
                        var tile = bio.SpawnSlotObject(s);
                        // The returned tile is only used when the spawn call has not set the
                        // slot's segment itself.
                        if (s.spawnedSegment == null) s.spawnedSegment = tile;
                    }
                    if (s.spawnedSegment != null) s.spawnedSegment.OnUpdateContent();
                }
            }
            Layout(fpc);
        }
        catch (Exception e)
        {
            Plugin.L.LogError("[SLOTS] could not restore the extra slots: " + e);
        }
    }

    /// <summary>
    /// While there are more than twelve normal slots, the panel is scaled down by a factor of 1.5
    /// and made that much larger, so the extra slots fit in the same space.
    /// </summary>
    private static void Layout(FirstPersonItemController fpc)
    {
        var rt = BioScreenController.Instance?.itemsParentRect;
        if (rt == null) return;
        // Captured on the first call only, so later calls rescale from the original and never
        // compound.
        baseScale ??= rt.localScale;
        baseSize ??= rt.rect.size;
        int normal = 0;
        for (int j = 0; j < fpc.slots.Count; j++) if (IsNormal(fpc.slots[j])) normal++;
        // Example: a 400×300 panel at scale 1 becomes 600×450 at scale 2/3, covering the same
        // screen area with room for half as many slots again.
        float f = normal > GameMax ? 1.5f : 1f;
        rt.localScale = baseScale.Value / f;
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, baseSize.Value.x * f);
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, baseSize.Value.y * f);
    }
}
