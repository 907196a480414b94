using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace SoDVanillaSplit;

/// <summary>
/// SOD Motives looks up interactables by id through its FindInteractable
/// method. That lookup is answered from an index of the city's
/// interactables instead. The index is rebuilt whenever the list, its
/// size or its last entry changes. If anything goes wrong, the original search runs.
/// The number of lookups per second is logged.
///
/// FastMotivesNoteLookup=false turns the replacement off.
/// </summary>
internal static class MotivesCompat
{
    private static readonly Dictionary<int, Interactable> Index = new();
    private static IntPtr indexedList = IntPtr.Zero;
    private static IntPtr indexedLast = IntPtr.Zero;
    private static int indexedCount = -1;
    private static bool told;
    private static bool on = true;

    private static int window = -1, calls, lines;

    internal static void Hook(Harmony harmony)
    {
        try
        {
            Assembly mod = null;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                if (a.GetName().Name == "SODMotives") mod = a;
            // No SODMotives assembly loaded means nothing is patched.
            if (mod == null) return;

            var persist = mod.GetType("SODMotives.Persistence");
            MethodInfo find = AccessTools.Method(persist, "FindInteractable");
            if (find == null)
            {
                Plugin.L.LogInfo("[COMPAT] SOD Motives found, but not its note lookup; left alone");
                return;
            }

            harmony.Patch(find,
                prefix: new HarmonyMethod(typeof(MotivesCompat), nameof(Find)));
            // Patched even when the setting is off, so lookups are still counted.
            on = Plugin.MotivesFix.Value;
            Plugin.L.LogInfo(on
                ? "[COMPAT] SOD Motives note lookup now uses an index"
                : "[COMPAT] SOD Motives note lookup left as it is "
                + "(FastMotivesNoteLookup off); only counted");
        }
        catch (Exception e) { Plugin.L.LogWarning("[COMPAT] SOD Motives hook: " + e.Message); }
    }

    // Answers the lookup from the index; returns true to let the original search run.
    private static bool Find(CityData city, int id, ref Interactable __result)
    {
        calls++;
        // Truncated to whole seconds: 12.2 and 12.7 share one window.
        int now = (int)UnityEngine.Time.unscaledTime;
        if (now != window)
        {
            // The first window is never reported, and at most 60 lines are logged in total.
            if (window >= 0 && calls > 1)
                if (lines++ < 60)
                    Plugin.L.LogInfo($"[COMPAT] SOD Motives looked up notes {calls} times in the last second");
            window = now;
            calls = 0;
        }
        if (!on) return true;
        try
        {
            var list = city?.interactableDirectory;
            if (list == null) return true;
            // Rebuilt when the list pointer, its count or its last entry differs from the last
            // build, so an entry removed and another added between lookups is seen.
            IntPtr last = list.Count > 0 ? list[list.Count - 1]?.Pointer ?? IntPtr.Zero : IntPtr.Zero;
            if (list.Pointer != indexedList || list.Count != indexedCount || last != indexedLast)
            {
                Index.Clear();
                for (int i = 0; i < list.Count; i++)
                {
                    Interactable it = list[i];
                    // Null entries are skipped; for a duplicate id the later entry wins.
                    if (it != null) Index[it.id] = it;
                }
                indexedList = list.Pointer;
                indexedCount = list.Count;
                indexedLast = last;
                if (!told) { told = true; Plugin.L.LogInfo($"[COMPAT] indexed {Index.Count} objects for SOD Motives"); }
            }
            Index.TryGetValue(id, out Interactable found);
            __result = found;
            // An id missing from the index yields null, and the original search does not run.
            return false;
        }
        catch { return true; }
    }
}
