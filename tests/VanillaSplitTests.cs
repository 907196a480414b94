/*
 * Tests the vanilla-split plugin. It builds split disks from one branch of a parent disk, removes
 * the parents from loot, answers Persistence.FindInteractable from a rebuilt index, and pays once
 * when a split disk is installed, tracked in a per-seed file. Tests that turn a setting off switch
 * it back on in finally. The payout tests use a fresh random seed so marks saved by earlier runs
 * never match.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using Host;
using SoDVanillaSplit;
using Xunit;
using Persistence = SODMotives.Persistence;

namespace SoDMods.Tests
{
    public class VanillaSplitTests
    {
        [Fact]
        public void V1_Load_binds_its_settings_and_patches_the_game()
        {
            Game.NewCity();
            var cfg = File.ReadAllText(Path.Combine(Game.ConfigDir, "alnotra.sod.vanillasplit.cfg"));
            Assert.Contains("RemoveParents = True", cfg);
            Assert.Contains("FastMotivesNoteLookup = True", cfg);
            Assert.Contains("InstallPayout = True", cfg);
            foreach (var method in new[] { AccessTools.Method(typeof(Toolbox), "Start"), AccessTools.Method(typeof(InteriorCreator), "StartLoading"),
                AccessTools.Method(typeof(UpgradesController), "InstallSyncDisk"), AccessTools.Method(typeof(Persistence), "FindInteractable") })
                Assert.Contains(Plugin.GUID, Harmony.GetPatchInfo(method).Owners);
        }

        [Fact]
        public void V2_Each_split_disk_is_its_parents_branch_with_its_tiers_price_and_shops()
        {
            Game.NewCity();
            // The split keeps only its parent's address effect: 40 base, two 25 upgrades, no
            // second option, price 400.
            var disk = Game.Disk("Urbex Addresses");
            Assert.Equal(SyncDiskPreset.Effect.MoneyForAddresses, disk.mainEffect1);
            Assert.Equal(40f, disk.mainEffect1Value);
            Assert.Equal("Address bounty", disk.mainEffect1Name);
            Assert.Equal(SyncDiskPreset.Effect.none, disk.mainEffect2);
            Assert.Equal(SyncDiskPreset.Effect.none, disk.mainEffect3);
            Assert.Equal(new[] { SyncDiskPreset.UpgradeEffect.MoneyForAddresses, SyncDiskPreset.UpgradeEffect.MoneyForAddresses }, disk.option1UpgradeEffects);
            Assert.Equal(new[] { 25f, 25f }, disk.option1UpgradeValues);
            Assert.Empty(disk.option2UpgradeEffects);
            Assert.Equal(400, disk.price);
            var menus = UnityEngine.Resources.FindObjectsOfTypeAll<MenuPreset>();
            Assert.Contains(disk, menus.First(m => m.name == "SyncClinic").syncDisks);
            Assert.DoesNotContain(disk, menus.First(m => m.name == "BlackMarketTrader").syncDisks);
            // Three split disks are made from the one parent, Urbex.
            Assert.Equal(3, Splits.Table.Length);
            Assert.Equal(new[] { "Urbex" }, Splits.Parents);
        }

        [Fact]
        public void V3_The_first_city_load_is_logged_and_the_parents_leave_the_loot_only_when_asked()
        {
            // The load log is written only on the very first call, so it shows up in StartLog but
            // not after NewCity.
            Assert.Contains(Game.StartLog, l => l.Contains("[LOOT] first call, allSyncDisks=") && l.Contains("parents present=1"));
            Game.NewCity();
            Assert.False(Game.Logged("[LOOT] first call"));
            Assert.Null(Game.Disk("Urbex"));
            Assert.NotNull(Game.Disk("Urbex Blueprints"));
            // With RemoveParents off, the parent stays alongside its split disks.
            Plugin.RemoveParents.Value = false;
            try
            {
                Game.NewCity();
                Assert.NotNull(Game.Disk("Urbex"));
                Assert.NotNull(Game.Disk("Urbex Blueprints"));
            }
            finally { Plugin.RemoveParents.Value = true; }
        }

        [Fact]
        public void V4_Motives_lookups_come_from_an_index_rebuilt_when_the_list_changes()
        {
            Game.NewCity();
            var city = CityData.Instance;
            // The lookup has to return the same instance the directory holds.
            Assert.Same(World.Target.interactable, Persistence.FindInteractable(city, World.Target.interactable.id));
            // The index is rebuilt for a longer list; of two with one id the later wins, a missing id is null.
            var first = new Interactable { id = 600 };
            var later = new Interactable { id = 600 };
            city.interactableDirectory.Add(first);
            city.interactableDirectory.Add(later);
            // With two entries of id 600, the later one wins.
            Assert.Same(later, Persistence.FindInteractable(city, 600));
            Assert.Null(Persistence.FindInteractable(city, 9999));
            // One taken out and another added: the count is the same, and the index is still rebuilt.
            var added = new Interactable { id = 601 };
            city.interactableDirectory.Remove(later);
            city.interactableDirectory.Add(added);
            Assert.Same(added, Persistence.FindInteractable(city, 601));
            // After later is removed, first is the only id 600 left.
            Assert.Same(first, Persistence.FindInteractable(city, 600));

            // Hooked with the setting off: the mod's own search runs and finds the first.
            var harmony = new Harmony(Plugin.GUID);
            // The plugin's prefix is removed first so MotivesCompat.Hook can add its own patch.
            // The finally block removes it again and re-hooks with the setting on.
            var find = AccessTools.Method(typeof(Persistence), "FindInteractable");
            harmony.Unpatch(find, HarmonyPatchType.Prefix, Plugin.GUID);
            Plugin.MotivesFix.Value = false;
            try
            {
                MotivesCompat.Hook(harmony);
                Assert.Same(first, Persistence.FindInteractable(city, 600));
            }
            finally
            {
                harmony.Unpatch(find, HarmonyPatchType.Prefix, Plugin.GUID);
                Plugin.MotivesFix.Value = true;
                MotivesCompat.Hook(harmony);
            }
        }

        [Fact]
        public void V4_Lookups_are_counted_per_second()
        {
            Game.NewCity();
            Game.Frames(60);
            // Five lookups happen in one second. The log is cleared, and the first lookup in the
            // next second reports them.
            for (int i = 0; i < 5; i++) Persistence.FindInteractable(CityData.Instance, 102);
            Game.Log.Clear();
            Game.Frames(60);
            Persistence.FindInteractable(CityData.Instance, 102);
            Assert.True(Game.Logged("looked up notes 5 times in the last second"));
        }

        [Fact]
        public void V5_Installing_a_split_disk_pays_for_its_own_kind_once_per_game_and_remembers_it()
        {
            Game.NewCity();
            // A new random seed gives this game no payout mark yet.
            CityData.Instance.seed = Guid.NewGuid().ToString("N");
            var money = GameplayController.Instance;
            World.Install("Urbex Addresses");
            Assert.Equal(80, money.money);   // two addresses found, 40 each
            Assert.True(Game.Logged("[RETRO] MoneyForAddresses: paid 80 for 2"));
            Assert.False(Game.Logged("[RETRO] MoneyForBlueprints"));
            var file = File.ReadAllLines(Path.Combine(Game.ConfigDir, "alnotra.sod.vanillasplit.retro.txt"));
            // The retro file stores the count paid for this seed's kind: 2 addresses.
            Assert.Contains($"Standin-{CityData.Instance.seed}|MoneyForAddresses=2", file);

            // A second disk of the same kind is a raise and pays nothing, even for a new find.
            GameplayController.Instance.factList[2].isFound = true;
            World.Install("Urbex Addresses");
            Assert.Equal(80, money.money);
        }

        [Fact]
        public void V5_A_later_install_in_the_same_game_pays_only_what_is_new()
        {
            Game.NewCity();
            var seed = CityData.Instance.seed = Guid.NewGuid().ToString("N");
            World.Install("Urbex Passcodes");
            Assert.Equal(30, GameplayController.Instance.money);

            // Reloaded with the same seed and one more passcode, the install pays only for what
            // lies beyond the stored mark.
            Game.NewCity();   // the same game loaded again, one passcode more
            CityData.Instance.seed = seed;
            GameplayController.Instance.acquiredPasscodes.Add("9999");
            World.Install("Urbex Passcodes");
            Assert.Equal(30, GameplayController.Instance.money);

            // An older save has fewer passcodes. It pays 0 and leaves the stored mark where it
            // was.
            Game.NewCity();   // from an older save: nothing new, and the mark is not lowered
            CityData.Instance.seed = seed;
            World.Install("Urbex Passcodes");
            Assert.Equal(0, GameplayController.Instance.money);
            Assert.True(Game.Logged("nothing new since the last payout"));

            // Since the mark was not lowered, the later save's passcodes are already paid for.
            Game.NewCity();   // the later save again: its passcodes were paid
            CityData.Instance.seed = seed;
            GameplayController.Instance.acquiredPasscodes.Add("9999");
            World.Install("Urbex Passcodes");
            Assert.Equal(0, GameplayController.Instance.money);

            // With InstallPayout off, even a new seed pays nothing.
            Plugin.InstallPayout.Value = false;
            try
            {
                Game.NewCity();
                CityData.Instance.seed = Guid.NewGuid().ToString("N");
                World.Install("Urbex Blueprints");
                Assert.Equal(0, GameplayController.Instance.money);
            }
            finally { Plugin.InstallPayout.Value = true; }
        }
    }
}
