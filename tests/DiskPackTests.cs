/*
 * Covers what the disk pack sets up on load and what follows from it. That means which disks are
 * registered, the one-time removal of listed vanilla disks, how Deep Pockets tiers size the
 * inventory, how a disk change pushes tier multipliers into game values, and how NewDisks.Pick
 * reads a tier list. Upgrade is also used by CityTests to raise a disk's tier. Tests that change
 * static config entries restore their defaults in finally, because the next test reuses them.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Host;
using SoDDiskPack;
using UnityEngine;
using Xunit;
using Slot = FirstPersonItemController.InventorySlot;

namespace SoDMods.Tests
{
    public class DiskPackTests
    {
        /// <summary>
        /// Each call raises the same installed disk by one tier, so times = 3 takes a fresh install
        /// to tier 3.
        /// </summary>
        internal static void Upgrade(UpgradesController.Upgrades u, int times = 1)
        {
            for (int i = 0; i < times; i++) UpgradesController.Instance.UpgradeSyncDisk(u);
        }

        [Fact]
        public void D1_Load_binds_registers_patches_adds_its_behaviours_and_watches_its_settings()
        {
            Game.NewCity();
            // The settings file is written on load, so its default lines are visible after the
            // first city.
            var cfg = File.ReadAllText(Path.Combine(Game.ConfigDir, "alnotra.sod.diskpack.cfg"));
            foreach (var line in new[] { "[Prowler]", "CrouchSpeed = 1.75", "ThrowSpeed = 7", "[EasyDrag]", "FineReduction = 0.25",
                "MinimumClues = 2", "PinNamedPerson = True", "TierSlots = 1,2,3", "MaxInventorySlots = 18" })
                Assert.Contains(line, cfg);
            Assert.NotNull(Game.Disk("alnotra.sod.diskpack_Prowler"));
            // Each hooked method must list the plugin's GUID among its Harmony patch owners.
            foreach (var method in new[] { AccessTools.Method(typeof(FirstPersonItemController), "SetSlotSize"), AccessTools.Method(typeof(Toolbox), "Start"),
                AccessTools.Method(typeof(UpgradeEffectController), "OnSyncDiskChange"), AccessTools.Method(typeof(Player), "Update"),
                AccessTools.Method(typeof(Citizen), "RecieveDamage"), AccessTools.Method(typeof(NewAddress), "SetTargetMode") })
                Assert.Contains(Plugin.GUID, Harmony.GetPatchInfo(method).Owners);
            // Single proves each behaviour exists exactly once and has not been added again by a
            // later city.
            foreach (var type in new[] { typeof(ProwlerMover), typeof(HeavyweightPush), typeof(DeadliftMover), typeof(DeadliftThrow), typeof(EasyDrag), typeof(ConfigWatchPump) })
                Assert.Single(Resources.FindObjectsOfTypeAll(new Il2CppSystem.Type(type)));
            Assert.Contains(ThumbscrewsDialog.MsgId, DialogUIRework.TabbedDialogUI.Tabs["Investigation"]);
        }

        [Fact]
        public void D2_Every_enabled_disk_is_registered_and_found_by_LevelOf_once_installed()
        {
            Game.NewCity();
            var clinic = Resources.FindObjectsOfTypeAll<MenuPreset>().First(m => m.name == "SyncClinic");
            // TailoredCoat is skipped because its settings set Enabled = False. Every other disk
            // must exist under the "alnotra.sod.diskpack_" prefix and be sold at the clinic.
            foreach (var def in Plugin.Disks().Where(d => d.Key != "TailoredCoat"))
            {
                var preset = Game.Disk("alnotra.sod.diskpack_" + def.DiskName);
                Assert.NotNull(preset);
                Assert.Contains(preset, clinic.syncDisks);
            }
            // Set Enabled = False in the settings: not registered.
            Assert.Null(Game.Disk("alnotra.sod.diskpack_Tailored Coat"));

            // LevelOf gives -1 when the disk is not installed, 0 on install and 1 after one
            // upgrade.
            Assert.Equal(-1, Plugin.LevelOf("_Connoisseur"));
            var up = World.Install("Connoisseur");
            Assert.Equal(0, Plugin.LevelOf("_Connoisseur"));
            Upgrade(up);
            Assert.Equal(1, Plugin.LevelOf("_Connoisseur"));
        }

        [Fact]
        public void D2_Slow_Burn_writes_its_drain_setting_into_the_game_effect()
        {
            Game.NewCity();
            var up = World.Install("Slow Burn");
            // Values are compared to 4 decimals: -0.15 at install, -0.35 after two upgrades.
            Assert.Equal(-0.15f, UpgradeEffectController.Instance.GetUpgradeEffect(SyncDiskPreset.Effect.reduceDrain), 4);
            Upgrade(up, 2);
            Assert.Equal(-0.35f, UpgradeEffectController.Instance.GetUpgradeEffect(SyncDiskPreset.Effect.reduceDrain), 4);
        }

        [Fact]
        public void D3_Listed_vanilla_disks_are_flagged_and_removed_at_the_first_Toolbox_Start_only()
        {
            // Game.NewCity is not called first because this reads state left by the very first
            // Toolbox Start. The later NewCity shows the disabled flag is not applied again.
            Assert.True(Game.FirstLockpicker.disabled);
            Assert.DoesNotContain(Game.FirstLockpicker, Game.FirstToolbox.allSyncDisks);
            Assert.All(Game.FirstMenus, m => Assert.DoesNotContain(Game.FirstLockpicker, m.syncDisks));
            Assert.Contains("=== disable pass complete, 1 of 2 names matched ===", string.Join("\n", Game.StartLog));
            Assert.Contains("=== remove pass complete: 1 from Toolbox, 2 across 2 menu presets ===", string.Join("\n", Game.StartLog));
            Game.NewCity();
            Assert.False(Game.Disk("Lockpicker").disabled);
        }

        /// <summary>
        /// Counts only Normal slots, so static slots never affect the sizes asserted below.
        /// </summary>
        private static int Normal() => FirstPersonItemController.Instance.slots.Count(s => s.isStatic == Slot.StaticSlot.Normal);

        [Fact]
        public void D4_Deep_Pockets_and_the_lining_add_slots_above_twelve()
        {
            Game.NewCity();
            // The default is 4 slots and installing gives 6. With TierSlots 1,2,3, tier 3 adds 1 +
            // 2 + 3 = 6 for 12, and the lining's upgrade adds 2 more for 14, matching the logged 6
            // + 8.
            Assert.Equal(4, Normal());
            var pockets = World.Install("Deep Pockets");
            Assert.Equal(6, Normal());
            Upgrade(pockets, 3);
            Assert.Equal(12, Normal());
            Upgrade(World.Install("Smuggler's Lining"));
            Assert.Equal(14, Normal());
            Assert.True(Game.Logged("[SLOTS] game asked 6, Deep Pockets tier 3, upgrades add 8, size 14"));
            var slots = FirstPersonItemController.Instance.slots;
            // After resizing, slot indices must still run 0, 1, 2 ... with no gaps.
            for (int i = 0; i < slots.Count; i++) Assert.Equal(i, slots[i].index);
            Assert.All(slots.Where(s => s.isStatic == Slot.StaticSlot.Normal), s => Assert.NotNull(s.spawnedSegment));
            var items = BioScreenController.Instance.itemsParentRect;
            Assert.Equal(600f, items.rect.width, 3);
            Assert.Equal(1f / 1.5f, items.localScale.x, 3);
        }

        [Fact]
        public void D4_The_size_is_capped_at_18_never_below_the_ask_and_tiers_parse_leniently()
        {
            Game.NewCity();
            Upgrade(World.Install("Deep Pockets"), 3);
            try
            {
                // Tier 3 with "10,10,10" would be 6 + 30 = 36, which is capped at 18.
                Plugin.DpTierSlots.Value = "10,10,10";
                UpgradeEffectController.Instance.OnSyncDiskChange();
                Assert.Equal(18, Normal());
                // Raising MaxInventorySlots to 40 still yields 18, so 18 is a hard ceiling.
                Plugin.MaxInventorySlots.Value = 40;
                UpgradeEffectController.Instance.OnSyncDiskChange();
                Assert.Equal(18, Normal());
                // A maximum of 2 is below the game's ask of 6, and the ask wins.
                Plugin.MaxInventorySlots.Value = 2;
                UpgradeEffectController.Instance.OnSyncDiskChange();
                Assert.Equal(6, Normal());
                Plugin.MaxInventorySlots.Value = 18;
                // Spaces are trimmed and "x" counts as 0: 6 + 1 + 0 + 3 = 10.
                Plugin.DpTierSlots.Value = " 1, x ,3";
                UpgradeEffectController.Instance.OnSyncDiskChange();
                Assert.Equal(10, Normal());
            }
            finally
            {
                Plugin.DpTierSlots.Value = "1,2,3";
                Plugin.MaxInventorySlots.Value = 18;
            }
        }

        [Fact]
        public void D4_Shrinking_trims_empty_slots_before_full_ones()
        {
            Game.NewCity();
            Upgrade(World.Install("Deep Pockets"), 3);
            try
            {
                // 6 + 3 + 3 + 4 = 16 slots.
                Plugin.DpTierSlots.Value = "3,3,4";
                UpgradeEffectController.Instance.OnSyncDiskChange();
                var normal = FirstPersonItemController.Instance.slots.Where(s => s.isStatic == Slot.StaticSlot.Normal).ToList();
                Assert.Equal(16, normal.Count);
                // Slots 1 and 4 are left empty (-1). Every other slot holds an item id of 100 plus
                // its position.
                for (int i = 0; i < normal.Count; i++) normal[i].interactableID = i == 1 || i == 4 ? -1 : 100 + i;

                // Dropping to 14 removes two slots, and the two empty ones go, so nothing is
                // dropped.
                Plugin.DpTierSlots.Value = "3,3,2";
                UpgradeEffectController.Instance.OnSyncDiskChange();
                Assert.Equal(14, Normal());
                Assert.Empty(FirstPersonItemController.Instance.dropped);

                // One more slot must go with no empty ones left, so the last full slot, id 115, is
                // dropped.
                Plugin.DpTierSlots.Value = "3,3,1";
                UpgradeEffectController.Instance.OnSyncDiskChange();
                Assert.Equal(13, Normal());
                Assert.Equal(new[] { 115 }, FirstPersonItemController.Instance.dropped);
            }
            finally { Plugin.DpTierSlots.Value = "1,2,3"; }
        }

        [Fact]
        public void D5_A_disk_change_applies_the_tiers_to_crouch_hits_food_and_drag()
        {
            Game.NewCity();
            var gc = GameplayControls.Instance;
            var coffee = Resources.FindObjectsOfTypeAll<RetailItemPreset>().First(r => r.name == "Coffee");
            World.Install("Prowler");
            World.Install("Fractured Tranquility");
            var food = World.Install("Connoisseur");
            Upgrade(food);
            // All three disks are at tier 0 or 1 here, and each multiplier is read straight from
            // its tier value.
            Assert.Equal(1.75f, NewDisks.CrouchMult);
            Assert.Equal(1.5f, NewDisks.HitMult);
            Assert.Equal(7.5f, gc.playerKOPunchForce, 3);
            Assert.Equal(0.26f, coffee.hydration, 4);
            Assert.Equal(-0.05f, coffee.energy, 4);
            // A single tier value "5" turns into a drag multiplier of 3, restored to "1" in
            // finally.
            NewDisks.DeadliftTiers.Value = "5";
            try
            {
                World.Install("Deadlift");
                Assert.Equal(3f, NewDisks.DragMult);
            }
            finally { NewDisks.DeadliftTiers.Value = "1"; }
            // Uninstalling Connoisseur returns coffee to its base hydration of 0.2.
            UpgradesController.Instance.UninstallSyncDisk(food);
            Assert.Equal(0.2f, coffee.hydration, 4);

            // Food first found after the multiplier was set is still scaled by it.
            var cache = (System.Collections.IDictionary)typeof(NewDisks).GetField("foodItems", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // Every retail preset is destroyed and the cache emptied so that Tea only comes into
            // being after Connoisseur is already installed.
            foreach (var item in Resources.FindObjectsOfTypeAll<RetailItemPreset>()) Object.Destroy(item);
            cache.Clear();
            RetailItemPreset tea = null;
            try
            {
                food = World.Install("Connoisseur");
                tea = new RetailItemPreset { name = "Tea", hydration = 0.5f };
                // Installing another disk fires a disk change, and Tea is found then and scaled,
                // 0.5 to 0.6.
                World.Install("Slow Burn");
                Assert.Equal(0.6f, tea.hydration, 4);
            }
            finally
            {
                UpgradesController.Instance.UninstallSyncDisk(food);
                Object.Destroy(tea);
                cache.Clear();
                Game.NewCity();
            }
        }

        [Fact]
        public void D5_Pick_reads_the_tier_list()
        {
            // A separate pick.cfg holds a throwaway entry whose list is "1.5, 2,x".
            var entry = new BepInEx.Configuration.ConfigFile(Path.Combine(Game.ConfigDir, "pick.cfg"), false).Bind("T", "Tiers", "1.5, 2,x", "");
            // Index -1 returns the fallback, 9.
            Assert.Equal(9f, NewDisks.Pick(entry, -1, 9f));
            Assert.Equal(1.5f, NewDisks.Pick(entry, 0, 9f));
            Assert.Equal(2f, NewDisks.Pick(entry, 1, 9f));
            // Index 2 is "x", which does not parse, so the fallback is returned.
            Assert.Equal(9f, NewDisks.Pick(entry, 2, 9f));
            entry.Value = "1.75";
            // With a one-item list, an index past its end still returns that item.
            Assert.Equal(1.75f, NewDisks.Pick(entry, 3, 9f));
        }
    }
}
