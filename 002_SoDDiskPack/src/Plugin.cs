/*
 * Registers the disk pack's sync disks with SOD.Common and wires up the code that gives them their
 * effects. Load binds this plug-in's settings and lets the other settings classes bind theirs on
 * the same config file. It then builds each enabled disk from the Disks table through Register,
 * applies every Harmony patch, adds the behaviours to the loader's object and starts ConfigWatch.
 * Register writes into a preset only the effects the game applies itself; tiers of disks marked
 * TiersInCode are left to the plug-in. RecomputeAll first records the game's base security reset
 * time once, then uses LevelOf to read four installed disks' upgrade levels and passes them to
 * NewDisks.Apply.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;

namespace SoDDiskPack;

[BepInPlugin(GUID, "SoD Disk Pack", "1.0.0")]
public class Plugin : BasePlugin
{
    public const string GUID = "alnotra.sod.diskpack";

    internal static ManualLogSource L;
    /// <summary>
    /// Kept so that Register and the other classes can bind more settings to this same file after
    /// Load has handed it over.
    /// </summary>
    internal static ConfigFile Cfg;
    internal static ConfigEntry<string> DpTierSlots;
    internal static ConfigEntry<int> CoatUpgradeSlots;
    internal static ConfigEntry<int> LiningUpgradeSlots;
    internal static ConfigEntry<int> MaxInventorySlots;
    internal static ConfigEntry<string> DisableList;
    internal static ConfigEntry<string> RemoveList;

    /// <summary>The game's security reset time before any disk changed it; taken at the first RecomputeAll.</summary>
    internal static float? BaseSecurityReset;

    /// <summary>
    /// These are the sale location names given to the builder, shared by every disk that is not
    /// retired.
    /// </summary>
    private static readonly string[] Clinics = { "SyncClinic", "BlackMarketTrader" };

    public override void Load()
    {
        L = Log;
        Cfg = Config;
        DpTierSlots = Cfg.Bind("DeepPockets", "TierSlots", "1,2,3",
            "Inventory slots each Deep Pockets upgrade adds: tier 1, tier 2, tier 3 (summed up to the tier reached).");
        CoatUpgradeSlots = Cfg.Bind("TailoredCoat", "UpgradeSlots", 2, "Inventory slots the Tailored Coat upgrade adds.");
        LiningUpgradeSlots = Cfg.Bind("SmugglersLining", "UpgradeSlots", 2, "Inventory slots the Smuggler's Lining upgrade adds.");
        MaxInventorySlots = Cfg.Bind("Inventory", "MaxInventorySlots", 18, "The most inventory slots the disks can give (at most 18).");
        DisableList = Cfg.Bind("VanillaDisks", "DisableVanillaDisks", "",
            "Comma-separated names of vanilla sync disks to flag as disabled.");
        RemoveList = Cfg.Bind("VanillaDisks", "RemoveVanillaDisks", "",
            "Comma-separated names of vanilla sync disks to take out of the game's disk list and every shop.");

        // Every settings class binds and every disk is registered here, during Load, ahead of the
        // patches and behaviours that act on them.
        NewDisks.Bind(Cfg);
        DeadliftThrowSettings.Bind(Cfg);
        EasyDrag.Bind(Cfg);
        LowProfile.Bind();
        Thumbscrews.Register();
        foreach (var def in Disks()) Register(def);

        var harmony = new Harmony(GUID);
        harmony.PatchAll();
        AddComponent<ProwlerMover>();
        AddComponent<HeavyweightPush>();
        AddComponent<DeadliftMover>();
        AddComponent<DeadliftThrow>();
        AddComponent<EasyDrag>();
        ConfigWatch.Start(this);
        L.LogInfo($"{GUID} loaded: settings in {Cfg.ConfigFilePath}, {harmony.GetPatchedMethods().Count()} methods patched");
    }

    // One definition per disk; the tiers of the disks marked TiersInCode are worked out by the plug-in.
    internal static List<DiskDef> Disks()
    {
        // Drain(n) is the Slow Burn value that NewDisks.Pick gives for level n. Slow Burn's main
        // value is Drain(0) and each tier value is the step to the next level. So the main value
        // plus the first k tier values telescopes to Drain(k); for k = 2 that is Drain(0) +
        // (Drain(1) − Drain(0)) + (Drain(2) − Drain(1)).
        float Drain(int level) => NewDisks.Pick(NewDisks.SlowBurnTiers, level, 0f);
        // Slow Burn is the only disk whose tiers are written into its preset, since it is the only
        // one with TierEffects and without TiersInCode. Deep Pockets writes just its main
        // increaseInventory value of 2. Prowler, Deadlift and Thumbscrews get no tier
        // descriptions, so they get no upgrade options at all.
        return new List<DiskDef>
        {
            new DiskDef { Key = "Prowler", DiskName = "Prowler", EffectName = "Prowler",
                EffectDesc = "Walk faster while crouched.", Price = 600, Rarity = SyncDiskPreset.Rarity.medium,
                Manufacturer = SyncDiskPreset.Manufacturer.Kensington, SaleLocations = Clinics, TiersInCode = true },
            new DiskDef { Key = "FracturedTranquility", DiskName = "Fractured Tranquility", EffectName = "Heavy Hands",
                EffectDesc = "Your hits throw people harder, and a knocked-out body flies with the swing.", Price = 800,
                Rarity = SyncDiskPreset.Rarity.rare, Manufacturer = SyncDiskPreset.Manufacturer.BlackMarket, SaleLocations = Clinics,
                TierDescs = new[] { "Hits throw people harder still.", "Hits throw people much harder.", "Hits send people flying." },
                TiersInCode = true },
            new DiskDef { Key = "SlowBurn", DiskName = "Slow Burn", EffectName = "Slow Burn",
                EffectDesc = "Alertness and energy drain more slowly.", Effect = SyncDiskPreset.Effect.reduceDrain, Value = Drain(0),
                Price = 500, Rarity = SyncDiskPreset.Rarity.common, Manufacturer = SyncDiskPreset.Manufacturer.Starch, SaleLocations = Clinics,
                TierDescs = new[] { "Drain slower still.", "Drain much slower.", "Drain slowest." },
                TierEffects = new[] { SyncDiskPreset.UpgradeEffect.reduceDrain, SyncDiskPreset.UpgradeEffect.reduceDrain, SyncDiskPreset.UpgradeEffect.reduceDrain },
                TierValues = new[] { Drain(1) - Drain(0), Drain(2) - Drain(1), Drain(3) - Drain(2) } },
            new DiskDef { Key = "Connoisseur", DiskName = "Connoisseur", EffectName = "Connoisseur",
                EffectDesc = "Food and drink give more.", Price = 500, Rarity = SyncDiskPreset.Rarity.common,
                Manufacturer = SyncDiskPreset.Manufacturer.Starch, SaleLocations = Clinics,
                TierDescs = new[] { "Food gives more still.", "Food gives much more.", "Food gives the most." }, TiersInCode = true },
            new DiskDef { Key = "Deadlift", DiskName = "Deadlift", EffectName = "Deadlift",
                EffectDesc = "Throw a body you drag; knocked-out citizens can be dragged.", Price = 700,
                Rarity = SyncDiskPreset.Rarity.rare, Manufacturer = SyncDiskPreset.Manufacturer.BlackMarket, SaleLocations = Clinics,
                TiersInCode = true },
            new DiskDef { Key = "DeepPockets", DiskName = "Deep Pockets", EffectName = "Deep Pockets",
                EffectDesc = "More inventory slots.", Effect = SyncDiskPreset.Effect.increaseInventory, Value = 2f, Price = 700,
                Rarity = SyncDiskPreset.Rarity.medium, Manufacturer = SyncDiskPreset.Manufacturer.Kensington, SaleLocations = Clinics,
                TierDescs = new[] { "More slots.", "More slots still.", "The most slots." }, TiersInCode = true },
            new DiskDef { Key = "TailoredCoat", DiskName = "Tailored Coat", EffectName = "Tailored Coat",
                EffectDesc = "A coat cut with room to spare.", Price = 400, Rarity = SyncDiskPreset.Rarity.common,
                Manufacturer = SyncDiskPreset.Manufacturer.Kensington, SaleLocations = Clinics,
                TierDescs = new[] { "Inner pockets: more inventory slots." }, TiersInCode = true },
            new DiskDef { Key = "SmugglersLining", DiskName = "Smuggler's Lining", EffectName = "Smuggler's Lining",
                EffectDesc = "A lining with hidden room.", Price = 600, Rarity = SyncDiskPreset.Rarity.medium,
                Manufacturer = SyncDiskPreset.Manufacturer.BlackMarket, SaleLocations = Clinics,
                TierDescs = new[] { "Hidden pockets: more inventory slots." }, TiersInCode = true },
            new DiskDef { Key = "LowProfileDisk", DiskName = "Low Profile", EffectName = "Low Profile",
                EffectDesc = "Fines issued to you are cheaper.", Price = 600, Rarity = SyncDiskPreset.Rarity.medium,
                Manufacturer = SyncDiskPreset.Manufacturer.BlackMarket, SaleLocations = Clinics,
                TierDescs = new[] { "Your footsteps carry less far.", "Frightened citizens may cower instead of acting against you." },
                TiersInCode = true },
            new DiskDef { Key = "Thumbscrews", DiskName = "Thumbscrews", EffectName = "Thumbscrews",
                EffectDesc = "A witness who doesn't recognise a card can be pressed to name someone who fits it.", Price = 700,
                Rarity = SyncDiskPreset.Rarity.rare, Manufacturer = SyncDiskPreset.Manufacturer.BlackMarket, SaleLocations = Clinics },
        };
    }

    /// <summary>
    /// Builds one disk through SOD.Common's builder, then writes the effects the game applies
    /// itself straight into the preset the builder created.
    /// </summary>
    private static void Register(DiskDef def)
    {
        // The Enabled setting sits in a section named by the disk's Key. A disk switched off there
        // is never built or registered.
        if (!Cfg.Bind(def.Key, "Enabled", def.Enabled, $"Whether the {def.DiskName} disk is in the game.").Value) return;
        var b = SOD.Common.Lib.SyncDisks.Builder(def.DiskName, GUID)
            .SetPrice(def.Price).SetRarity(def.Rarity).SetManufacturer(def.Manufacturer)
            .AddEffect(def.EffectName, def.EffectDesc, out _);
        // Each tier description becomes one upgrade option; a null TierDescs gives the disk no
        // upgrades.
        foreach (var tier in def.TierDescs ?? new string[0]) b.AddUpgradeOption(tier, out _);
        if (def.SideName != null) b.AddSideEffect(def.SideName, def.SideDesc, out _);
        // A retired disk stays registered, so saves that hold it still load, but is sold nowhere.
        if (!def.Retired && def.SaleLocations != null) b.AddSaleLocation(def.SaleLocations);
        // The preset exists only after CreateAndRegister, so every field written below has to come
        // after this call.
        var p = b.CreateAndRegister().Preset;

        // Effects the game applies itself are written into the preset's own fields.
        if (def.Effect != SyncDiskPreset.Effect.none) { p.mainEffect1 = def.Effect; p.mainEffect1Value = def.Value; }
        // A side effect is written only when the definition names one. Otherwise the preset keeps
        // whatever side effect the builder left.
        if (def.SideEffect != SyncDiskPreset.Effect.none) { p.sideEffect = def.SideEffect; p.sideEffectValue = def.SideValue; }
        // The loop runs only for disks whose tiers are not worked out in code. It stops at the
        // shorter of TierEffects and the preset's upgrade list. TierValues is read at the same
        // index, so it must be at least as long as TierEffects.
        if (!def.TiersInCode && def.TierEffects != null)
            for (int i = 0; i < def.TierEffects.Length && i < p.option1UpgradeEffects.Count; i++)
            {
                p.option1UpgradeEffects[i] = def.TierEffects[i];
                p.option1UpgradeValues[i] = def.TierValues[i];
            }
        L.LogInfo($"[DISKS] registered {p.name}" + (def.Retired ? " (retired, not sold)" : ""));
    }

    /// <summary>-1 when no installed disk's preset name ends with suffix, else its upgrade level.</summary>
    internal static int LevelOf(string suffix)
    {
        // With no UpgradesController yet, upgrades is null, the loop below is skipped and the
        // result is -1.
        var upgrades = UpgradesController.Instance?.upgrades;
        for (int i = 0; upgrades != null && i < upgrades.Count; i++)
        {
            var u = upgrades[i];
            // The first installed match wins. A disk installed but not upgraded gives 0, which
            // differs from the -1 for a disk that is absent. Suffixes carry a leading underscore,
            // as in "_Prowler", so only names ending in exactly that part match.
            if (u?.preset != null && u.state == UpgradesController.SyncDiskState.installed && u.preset.name.EndsWith(suffix))
                return u.level;
        }
        return -1;
    }

    /// <summary>Hands the levels of the tiered disks to NewDisks.Apply.</summary>
    internal static void RecomputeAll()
    {
        // Before GameplayControls exists nothing is computed, and BaseSecurityReset stays unset
        // until a later call.
        var gc = GameplayControls.Instance;
        if (gc == null) return;
        // ??= takes the value only on the first call that gets this far. Later calls keep it even
        // after disks have changed securityResetTime.
        BaseSecurityReset ??= gc.securityResetTime;
        // The levels are passed by position in the order Prowler, Fractured Tranquility,
        // Connoisseur, Deadlift. Each suffix keeps the disk name's spaces.
        NewDisks.Apply(gc, LevelOf("_Prowler"), LevelOf("_Fractured Tranquility"), LevelOf("_Connoisseur"), LevelOf("_Deadlift"));
    }
}
