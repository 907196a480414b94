/*
 * Reads tiered multipliers for four disks from BepInEx config and applies them three ways: Apply
 * stores static multipliers and rewrites game values and food presets, per-frame MonoBehaviours
 * raise the first-person walk and run speeds, and Harmony patches scale hit forces. On a hit, the
 * RecieveDamage prefix sets PlayerHit and scales the ragdoll force. The SetKO prefix reads that
 * flag and queues a velocity push, which HeavyweightPush applies a couple of fixed steps later.
 * Bind must run before Apply or Pick, since the entries are null until then. Until Apply runs,
 * every multiplier stays at 1 and the movers and patches change nothing.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using Il2CppInterop.Runtime;
using UnityEngine;

namespace SoDDiskPack;

internal static class NewDisks
{
    /// <summary>
    /// Metres per second per step of HitForce above 1; the knock-out prefix multiplies it by
    /// HitMult minus 1.
    /// </summary>
    internal static ConfigEntry<float> HeavyPush;

    /// <summary>
    /// Each tier string is comma-separated, and Pick indexes it by disk level.
    /// </summary>
    internal static ConfigEntry<string> ProwlerTiers;
    internal static ConfigEntry<string> HeavyTiers;
    internal static ConfigEntry<string> SlowBurnTiers;
    internal static ConfigEntry<string> ConnoisseurTiers;

    private static float? baseDragForce;
    /// <summary>
    /// Captured on the first Apply, so later calls scale the game's own value instead of
    /// compounding earlier multipliers.
    /// </summary>
    private static float? baseKOForce;
    internal static ConfigEntry<string> DeadliftTiers;

    /// <summary>
    /// Read every frame or every hit by the movers and patches. A value of 1 means no effect.
    /// </summary>
    internal static float CrouchMult = 1f;
    internal static float HitMult = 1f;
    internal static float DragMult = 1f;
    internal static int DeadliftLevel = -1;

    internal static void Bind(ConfigFile cfg)
    {
        // The old tiered default is replaced by the single value.
        ProwlerTiers = cfg.Bind("Prowler", "CrouchSpeed", "1.75",
            "Crouch-walk speed multiplier while Prowler is installed (it has no upgrades).");
        // Only the exact old default is migrated; any other user value is kept. A single value
        // serves every level because Pick clamps the index to the last entry.
        if (ProwlerTiers.Value == "1.25,1.4,1.55,1.75") ProwlerTiers.Value = "1.75";
        HeavyPush = cfg.Bind("FracturedTranquility", "PushPerStep", 4f,
            "Extra speed (metres per second) given to a body you knock out, per step of HitForce above 1. At 3 that is 8.");
        HeavyTiers = cfg.Bind("FracturedTranquility", "HitForce", "1.5,2,2.5,3",
            "How hard your hits throw people (ragdoll force multiplier): installed, tier 1, tier 2, tier 3.");
        SlowBurnTiers = cfg.Bind("SlowBurn", "DrainFraction", "-0.15,-0.25,-0.35,-0.45",
            "Change to how fast alertness and energy drain (-0.15 = 15% slower): installed, tier 1, tier 2, tier 3. Summed with the other disks that write the same fields.");
        DeadliftTiers = cfg.Bind("Deadlift", "DragSpeedTest", "1",
            "Testing only: walk and run speed multiplier while dragging a body with Deadlift installed. 1 = off. The game's drag physics limit the effect. Capped at 3.");
        ConnoisseurTiers = cfg.Bind("Connoisseur", "FoodMultiplier", "1.2,1.3,1.4,1.5",
            "Multiplier on what food and drink give (nourishment, hydration, alertness, energy): installed, tier 1, tier 2, tier 3.");
    }

    /// <summary>
    /// A negative level means the disk is not installed and returns neutral. The index is clamped
    /// to the last entry, so "1.5,2,2.5,3" at level 5 gives 3. An unparseable entry also gives
    /// neutral.
    /// </summary>
    internal static float Pick(ConfigEntry<string> e, int level, float neutral)
    {
        if (level < 0) return neutral;
        var parts = (e.Value ?? "").Split(',');
        int idx = System.Math.Min(level, parts.Length - 1);
        // Parsing uses the invariant culture, so "2.5" reads the same under a comma-decimal
        // locale.
        return idx >= 0 && float.TryParse(parts[idx].Trim(),
            System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out float m) ? m : neutral;
    }

    /// <summary>
    /// Levels are -1 when a disk is absent and 0 when it is installed without upgrades. Each call
    /// recomputes everything from captured originals, so it can be repeated when tiers change.
    /// </summary>
    internal static void Apply(GameplayControls gc, int prowler, int heavy, int connoisseur, int deadlift)
    {
        DeadliftLevel = deadlift;
        // Clamped to the range 1 to 3, so a test value of 5 becomes 3 and 0.5 becomes 1.
        DragMult = Mathf.Clamp(Pick(DeadliftTiers, deadlift, 1f), 1f, 3f);
        if (baseDragForce.HasValue) gc.dragForceAmount = baseDragForce.Value;
        CrouchMult = Pick(ProwlerTiers, prowler, 1f);
        HitMult = Pick(HeavyTiers, heavy, 1f);
        // The knock-out force is scaled from the game's value, captured once.
        baseKOForce ??= gc.playerKOPunchForce;
        // For example, a Heavyweight level of 1 picks "2", giving twice the game's knock-out
        // force.
        gc.playerKOPunchForce = baseKOForce.Value * HitMult;
        float food = Pick(ConnoisseurTiers, connoisseur, 1f);
        // All food presets, cached once with their original values.
        if (foodItems.Count == 0)
            foreach (var o in Resources.FindObjectsOfTypeAll(Il2CppType.Of<RetailItemPreset>()))
            {
                var it = o.TryCast<RetailItemPreset>();
                // Keyed by native pointer, so duplicate wrappers of the same preset collapse into
                // one entry.
                if (it != null) foodItems[it.Pointer] = (it, it.nourishment, it.hydration, it.alertness, it.energy);
            }
        // Food values are rewritten only when the multiplier changes, since they are always
        // recomputed from the cached originals; with none cached yet, nothing counts as applied.
        if (foodItems.Count > 0 && System.Math.Abs(food - lastFood) > 0.0001f)
        {
            // lastFood starts at 1, so with Connoisseur absent and nothing applied before, no
            // preset is written.
            lastFood = food;
            foreach (var (it, n, h, al, en) in foodItems.Values)
                try
                {
                    // Only positive values are scaled; zero and negative effects keep their
                    // originals. For example, nourishment 0.3 at x1.5 becomes 0.45, while
                    // alertness -0.1 stays -0.1.
                    it.nourishment = n > 0 ? n * food : n;
                    it.hydration = h > 0 ? h * food : h;
                    it.alertness = al > 0 ? al * food : al;
                    it.energy = en > 0 ? en * food : en;
                }
                catch { }
        }
        Plugin.L.LogInfo($"[TIER] prowler={prowler} crouch x{CrouchMult} | heavyweight={heavy} hits x{HitMult} koForce={gc.playerKOPunchForce} | connoisseur={connoisseur} food x{lastFood} ({foodItems.Count} items) | deadlift={deadlift} drag x{DragMult} pull {gc.dragForceAmount:0.##}");
    }

    // All food presets with their original values.
    private static readonly Dictionary<nint, (RetailItemPreset item, float n, float h, float a, float e)> foodItems = new();
    private static float lastFood = 1f;
}

public class ProwlerMover : MonoBehaviour
{
    /// <summary>
    /// Il2CppInterop needs this native-pointer constructor for injected MonoBehaviours.
    /// </summary>
    public ProwlerMover(System.IntPtr p) : base(p) { }
    private float nextLog;
    /// <summary>
    /// Captured on the first crouched frame only. Re-reading it later would take the already raised
    /// speed as the base.
    /// </summary>
    private float? baseWalk;
    private bool raised;

    private void Update()
    {
        try
        {
            var fps = Player.Instance?.fps;
            var player = Player.Instance;
            if (fps == null || player == null) return;
            // The crouch counts once the transition is more than halfway through.
            bool crouching = player.isCrouched || player.crouchedTransition > 0.5f;
            if (NewDisks.CrouchMult > 1f && crouching)
            {
                if (!raised)
                {
                    baseWalk = fps.m_WalkSpeed;
                    raised = true;
                }
                // Recomputed from the base every frame. For example, a base of 3 at x1.75 gives
                // 5.25.
                fps.m_WalkSpeed = baseWalk.Value * NewDisks.CrouchMult;
                if (Time.unscaledTime > nextLog)
                {
                    nextLog = Time.unscaledTime + 3f;
                    Plugin.L.LogInfo($"[PROWLER] crouched, walk {baseWalk.Value:0.00} -> {fps.m_WalkSpeed:0.00}, speed now {fps.speed:0.00}");
                }
            }
            else if (raised)
            {
                // Restores the captured speed when the crouch ends or the multiplier drops to 1.
                fps.m_WalkSpeed = baseWalk.Value;
                raised = false;
            }
        }
        catch (System.Exception ex)
        {
            // Errors are logged at most once every 10 seconds, sharing the timer with the status
            // log.
            if (Time.unscaledTime > nextLog)
            {
                nextLog = Time.unscaledTime + 10f;
                Plugin.L.LogInfo("[PROWLER] " + ex.Message);
            }
        }
    }
}

// Fractured Tranquility: hits on people throw them harder, and a body that is
// knocked out goes flying in the direction of the swing.
// Ragdoll relaxation happens on the next fixed physics step, so the push is
// queued for a couple of steps.
[HarmonyPatch(typeof(Citizen), nameof(Citizen.RecieveDamage))]
internal static class HeavyweightPatch
{
    /// <summary>
    /// True only between this prefix and the postfix, so the knock-out patch acts only on a SetKO
    /// that runs while a player's hit is being processed.
    /// </summary>
    internal static bool PlayerHit;
    private static int logged;

    private static void Prefix(Actor fromWho, ref float ragdollForceMP)
    {
        PlayerHit = false;
        // A multiplier below 1 still scales the ragdoll force here, but the knock-out patch
        // requires more than 1.
        if (NewDisks.HitMult == 1f || fromWho == null) return;
        try
        {
            if (!fromWho.isPlayer) return;
            PlayerHit = true;
            ragdollForceMP *= NewDisks.HitMult;
            if (logged++ < 5)
                Plugin.L.LogInfo($"[HEAVY] player hit, ragdoll force x{NewDisks.HitMult}");
        }
        catch { }
    }

    // One hit, one push: cleared once the hit has been processed.
    private static void Postfix() => PlayerHit = false;
}

/// <summary>
/// Multiplies the knock-out force and queues a fling for bodies knocked out by the player's hits.
/// </summary>
[HarmonyPatch(typeof(NewAIController), nameof(NewAIController.SetKO))]
internal static class HeavyweightKOPatch
{
    private static int logged;

    private static void Prefix(NewAIController __instance, bool val, Vector3 impactDirection, ref float forceMultiplier)
    {
        // A false val is not a knock-out, so it is ignored.
        if (!val || !HeavyweightPatch.PlayerHit || NewDisks.HitMult <= 1f) return;
        forceMultiplier *= NewDisks.HitMult;
        try
        {
            var dir = impactDirection;
            // A near-zero impact direction falls back to the way the player faces.
            if (dir.sqrMagnitude < 0.01f && Player.Instance != null) dir = Player.Instance.transform.forward;
            // For example, a direction of (1, -0.2, 0) becomes (1, 0.25, 0) before it is
            // normalized.
            dir.y = Mathf.Max(dir.y, 0f) + 0.25f;   // tossed forwards, slightly up
            // A HitForce of 3 with the default push of 4 gives (3-1)*4 = 8 m/s; 1.5 gives 2 m/s.
            float speed = (NewDisks.HitMult - 1f) * NewDisks.HeavyPush.Value;
            HeavyweightPush.Queue(__instance.human, dir.normalized * speed);
            if (logged++ < 5)
                Plugin.L.LogInfo($"[HEAVY] knockout x{NewDisks.HitMult}: push {speed:0.0} m/s queued");
        }
        catch (System.Exception ex) { Plugin.L.LogInfo("[HEAVY] " + ex.Message); }
    }
}

public class HeavyweightPush : MonoBehaviour
{
    public HeavyweightPush(System.IntPtr p) : base(p) { }
    /// <summary>
    /// Static, so the patch can queue without an instance. Any active HeavyweightPush drains the
    /// queue.
    /// </summary>
    private static readonly List<(Human who, Vector3 v, int steps)> queue = new();
    private static int logged;

    internal static void Queue(Human who, Vector3 v)
    {
        if (who != null) queue.Add((who, v, 2));
    }

    private void FixedUpdate()
    {
        // Iterating backwards keeps RemoveAt from skipping entries.
        for (int i = queue.Count - 1; i >= 0; i--)
        {
            var job = queue[i];
            // Jobs start at 2 steps, so the push lands on the second fixed step after queueing.
            if (--job.steps > 0) { queue[i] = job; continue; }
            queue.RemoveAt(i);
            try
            {
                var rigs = job.who.GetComponentsInChildren<Rigidbody>();
                int n = 0;
                foreach (var rb in rigs)
                    if (rb != null && !rb.isKinematic)
                    {
                        // Each part gets the same speed change whatever its mass, so the body
                        // moves as a whole.
                        rb.AddForce(job.v, ForceMode.VelocityChange);   // mass-independent
                        n++;
                    }
                if (logged++ < 5)
                    Plugin.L.LogInfo($"[HEAVY] pushed {n} of {rigs.Length} body parts at {job.v.magnitude:0.0} m/s");
            }
            catch (System.Exception ex) { Plugin.L.LogInfo("[HEAVY] push: " + ex.Message); }
        }
    }
}

// Deadlift: move faster while dragging a body. The speeds are raised while
// the drag is live.
[HarmonyPatch]
public class DeadliftMover : MonoBehaviour
{
    public DeadliftMover(System.IntPtr p) : base(p) { }
    /// <summary>
    /// Static, so Update and the Player.Update postfix share one captured base.
    /// </summary>
    private static float baseWalk = -1f, baseRun = -1f;
    private static float nextLog;

    /// <summary>
    /// Running twice in a frame is harmless, since the speeds are recomputed from the base each
    /// time.
    /// </summary>
    private void Update() => Tick();

    // The game writes the locomotion speeds in player Update (after this script
    // would otherwise run), overwriting this every frame. Patched after Player.
    [HarmonyPatch(typeof(Player), nameof(Player.Update))]
    [HarmonyPostfix]
    private static void AfterPlayer() => Tick();

    internal static void Tick()
    {
        try
        {
            var player = Player.Instance;
            var fps = player?.fps;
            if (fps == null || player == null) return;
            var drag = InteractionController.Instance?.currentlyDragging;
            if (NewDisks.DragMult > 1f && drag != null && drag.dragIsActive)
            {
                // Capture the base walk/run from the player.
                if (baseWalk < 0f)
                {
                    float w = player.desiredWalkSpeed, r = player.desiredRunSpeed;
                    // Readings outside these ranges are rejected and retried on the next frame,
                    // with no speed change meanwhile.
                    if (w > 0.1f && w < 20f && r > 0.1f && r < 40f)
                    {
                        baseWalk = w;
                        baseRun = r;
                    }
                }
                if (baseWalk > 0f)
                {
                    float was = fps.m_WalkSpeed;
                    // For example, a base walk of 2 at x1.5 gives 3.
                    fps.m_WalkSpeed = baseWalk * NewDisks.DragMult;
                    fps.m_RunSpeed = baseRun * NewDisks.DragMult;
                    if (Time.unscaledTime > nextLog)
                    {
                        nextLog = Time.unscaledTime + 5f;
                        Plugin.L.LogInfo($"[DEADLIFT] dragging, walk {baseWalk:0.00} -> {fps.m_WalkSpeed:0.00} (the game had {was:0.00})");
                    }
                }
            }
            else if (baseWalk > 0f)
            {
                // Restores the player's desired speeds and clears the base, so the next drag
                // captures it again.
                fps.m_WalkSpeed = player.desiredWalkSpeed;
                fps.m_RunSpeed = player.desiredRunSpeed;
                baseWalk = baseRun = -1f;
            }
        }
        catch (System.Exception ex)
        {
            if (Time.unscaledTime > nextLog)
            {
                nextLog = Time.unscaledTime + 10f;
                Plugin.L.LogInfo("[DEADLIFT] " + ex.Message);
            }
        }
    }
}
