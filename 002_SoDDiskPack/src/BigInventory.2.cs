using System;
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace SoDDiskPack
{
    // Lets the inventory hold more normal slots than the game's own maximum.  While the game works
    // on its slots, any normal slot beyond GameMax is held aside, so its routines only ever see
    // the number they expect.  The held slots are put back afterwards, the count is brought to the
    // requested size, and the item grid is scaled so the extra slots fit on the screen.

    internal static class BigInventory
    {
        // The number of normal slots the game itself handles.

        internal const int GameMax = 12;

        // The most it is to run with.

        internal const int Max = 18;

        // The slot count asked for by the last HoldAside.

        private static int target;
        /// <summary>
        /// Captured on the first layout and never reset, so every later scale and size is worked
        /// out from these first values rather than from an already scaled grid.
        /// </summary>
        private static Vector3? baseScale;
        private static Vector2? baseSize;

        private static bool IsNormal(FirstPersonItemController.InventorySlot s)
        {
            // Static slots are never counted, held aside or trimmed; only slots whose isStatic is
            // False count towards the size.
            return s != null && s.isStatic == FirstPersonItemController.InventorySlot.StaticSlot.False;
        }

        // Takes every normal slot beyond GameMax out of the inventory and returns them, remembering
        // the size the inventory is to have when they are restored.
        internal static List<FirstPersonItemController.InventorySlot> HoldAside(FirstPersonItemController fpc, int size)
        {
            // Kept in a field because Restore is handed only the held list, not the size.
            target = size;
            var held = new List<FirstPersonItemController.InventorySlot>();
            var slots = fpc.slots;
            int normal = 0;
            for (int i = 0; i < slots.Count; i++)
            {
                var slot = slots[i];
                if (!IsNormal(slot))
                {
                    continue;
                }
                normal++;
                // Normal slots keep their order, so the first GameMax normal slots stay and every
                // later one is held; with 15 normal slots, the 13th to 15th go aside.
                if (normal > GameMax)
                {
                    held.Add(slot);
                    slots.RemoveAt(i);
                    // Stepping back one keeps the next slot from being skipped after RemoveAt
                    // shifts the list down.
                    i--;
                }
            }
            return held;
        }

        // Puts the held slots back, adds empty slots or removes surplus ones until the requested
        // size is reached, renumbers the slots, makes sure each has its square on the screen and
        // lays the grid out again.
        internal static void Restore(FirstPersonItemController fpc, List<FirstPersonItemController.InventorySlot> held)
        {
            try
            {
                var slots = fpc.slots;
                // A null list means nothing was held aside, so the count is left alone and only
                // the layout is refreshed.
                if (held != null)
                {
                    foreach (var slot in held)
                    {
                        slots.Add(slot);
                    }

                    int normal = 0;
                    for (int i = 0; i < slots.Count; i++)
                    {
                        if (IsNormal(slots[i]))
                        {
                            normal++;
                        }
                    }

                    // An interactableID of -1 marks a slot as empty, which is what the trimming
                    // loop below looks for.
                    for (; normal < target; normal++)
                    {
                        var empty = new FirstPersonItemController.InventorySlot();
                        empty.interactableID = -1;
                        slots.Add(empty);
                    }

                    // Empty slots go first.
                    for (int i = 0; i < slots.Count && normal > target; i++)
                    {
                        var slot = slots[i];
                        if (!IsNormal(slot) || slot.interactableID >= 0)
                        {
                            continue;
                        }
                        if (slot.spawnedSegment != null)
                        {
                            // The square on the screen is destroyed with its slot so no orphaned
                            // square stays in the grid.
                            UnityEngine.Object.Destroy(slot.spawnedSegment.gameObject);
                        }
                        slots.RemoveAt(i);
                        i--;
                        normal--;
                    }

                    // Then the last ones, emptied before they go.
                    for (int i = slots.Count - 1; i >= 0 && normal > target; i--)
                    {
                        var slot = slots[i];
                        if (!IsNormal(slot))
                        {
                            continue;
                        }
                        if (slot.interactableID >= 0)
                        {
                            // The slot's item is taken out through the game before the slot itself
                            // is dropped.
                            fpc.EmptySlot(slot, false, false, true, true);
                        }
                        if (slot.spawnedSegment != null)
                        {
                            UnityEngine.Object.Destroy(slot.spawnedSegment.gameObject);
                        }
                        slots.RemoveAt(i);
                        normal--;
                    }

                    var screen = BioScreenController.Instance;
                    for (int i = 0; i < slots.Count; i++)
                    {
                        var slot = slots[i];
                        // Indexes are renumbered after every add and removal so each slot's index
                        // matches its position in the list.
                        slot.index = i;
                        if (slot.spawnedSegment == null && screen != null)
                        {
                            InventorySquareController square = screen.SpawnSlotObject(slot);
                            // SpawnSlotObject may already set spawnedSegment itself; the returned
                            // square is used only when it has not.
                            if (slot.spawnedSegment == null)
                            {
                                slot.spawnedSegment = square;
                            }
                        }
                        if (slot.spawnedSegment != null)
                        {
                            slot.spawnedSegment.OnUpdateContent();
                        }
                    }
                }
                Layout(fpc);
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed so a failure here never stops the game's
                // own routine.
                Plugin.L.LogError("[SLOTS] could not restore the extra slots: " + e);
            }
        }

        // Shrinks the item grid and widens its area when there are more normal slots than the game
        // lays out itself, and returns it to its original scale and size otherwise.
        private static void Layout(FirstPersonItemController fpc)
        {
            RectTransform items = BioScreenController.Instance?.itemsParentRect;
            if (items == null)
            {
                return;
            }
            if (!baseScale.HasValue)
            {
                baseScale = items.localScale;
            }
            if (!baseSize.HasValue)
            {
                baseSize = items.rect.size;
            }

            int normal = 0;
            for (int i = 0; i < fpc.slots.Count; i++)
            {
                if (IsNormal(fpc.slots[i]))
                {
                    normal++;
                }
            }

            // With more than GameMax normal slots, the grid is drawn at two thirds of its scale
            // over one and a half times the area; a base of 400 by 300 becomes 600 by 450 drawn at
            // 0.667, which leaves the same footprint on screen while holding more squares.
            float factor = normal > GameMax ? 1.5f : 1f;
            items.localScale = baseScale.Value / factor;
            items.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, baseSize.Value.x * factor);
            items.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, baseSize.Value.y * factor);
        }
    }
}
