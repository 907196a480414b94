/*
 * Exercises installed disks through the game's own hooks: the alert timer that ends alerts on the
 * plugin's base reset time, Low Profile's fine cut, footstep range and cowering, and the watcher
 * that reloads the settings file once its write stamp settles. Each test calls Game.NewCity first,
 * installs disks with World.Install and advances play with Game.Frames before asserting. Config
 * entries are static and shared by every test, so any test that changes one sets it back in a
 * finally block or at its end.
 */
using System;
using System.IO;
using System.Linq;
using Host;
using SoDDiskPack;
using UnityEngine;
using Xunit;
using Mode = NewBuilding.AlarmTargetMode;

namespace SoDMods.Tests
{
    public class CityTests
    {
        [Fact]
        public void D12_Alerts_end_on_the_normal_timer_only_while_the_reset_time_is_longer()
        {
            Game.NewCity();
            World.Install("Prowler");
            // Everything below is timed against this 2 h base reset.
            Assert.Equal(2f, Plugin.BaseSecurityReset);
            var sd = SessionData.Instance;
            var flat = new GameObject("Flat 3").AddComponent<NewAddress>();
            var tower = new GameObject("Tower").AddComponent<NewBuilding>();
            // Both alerts are raised at game time 10, so the 2 h base timer runs out at 12.
            sd.gameTime = 10f;
            flat.SetTargetMode(Mode.Everyone, true);
            tower.SetTargetMode(Mode.Everyone, true);
            // A reset time longer than the base (6 h against 2 h) is the case where the base timer
            // takes over.
            GameplayControls.Instance.securityResetTime = 6f;
            // At 11.9 only 1.9 h have passed, so the alert must still stand.
            sd.gameTime = 11.9f;
            CitizenBehaviour.Instance.GameWorldCheck();
            Assert.Equal(Mode.Everyone, flat.targetMode);
            // At exactly 12 a full 2 h have passed, so both the address and the building drop to
            // None in the same check.
            sd.gameTime = 12f;
            CitizenBehaviour.Instance.GameWorldCheck();
            Assert.Equal(Mode.None, flat.targetMode);
            Assert.Equal(Mode.None, tower.targetMode);
            Assert.True(Game.Logged("[DEADAIR] alert at Flat 3 ended on the normal timer (2 h), not the disk's 6 h"));

            // With the reset time equal to the base, the base timer does not apply: an alert
            // raised at 12 still stands at 30, 18 h later.
            GameplayControls.Instance.securityResetTime = 2f;
            flat.SetTargetMode(Mode.Everyone, true);
            sd.gameTime = 30f;
            CitizenBehaviour.Instance.GameWorldCheck();
            Assert.Equal(Mode.Everyone, flat.targetMode);
        }

        [Fact]
        public void D13_Low_Profile_cuts_fines_shortens_footsteps_and_makes_citizens_cower()
        {
            Game.NewCity();
            var fine = new StatusController.StatusCount { finePerCount = 3 };
            var step = new AudioEvent { hearingRange = 10f };
            var audio = AudioController.Instance;
            var disk = World.Install("Low Profile");
            Game.Frames(60);
            // With FineCut at 0.25, 3 x 0.75 = 2.25, which comes out as 2.
            Assert.Equal(2, fine.GetPenaltyAmount());   // 3 x 0.75 = 2.25
            audio.PlayWorldFootstep(step, Player.Instance);
            // At tier 0 the player's footstep still reaches all three humans.
            Assert.Equal(3, audio.heardBy.Count);

            // After the first upgrade only the witness and target hear the player, yet the event's
            // hearingRange is still 10, so the cut does not overwrite the event.
            DiskPackTests.Upgrade(disk);
            Game.Frames(60);
            audio.PlayWorldFootstep(step, Player.Instance);
            Assert.Equal(new Human[] { World.Witness, World.Target }, audio.heardBy);
            Assert.Equal(10f, step.hearingRange);
            // Only the player's steps are cut.
            audio.PlayWorldFootstep(new AudioEvent { hearingRange = 4f }, World.Witness);
            Assert.Contains(World.Target, audio.heardBy);

            DiskPackTests.Upgrade(disk);
            Game.Frames(60);
            var cowering = new AIActionPreset { name = "Cowering" };
            var runAway = new AIActionPreset { name = "RunAway" };
            var flee = new NewAIGoal { preset = new AIGoalPreset { name = "Flee" } };
            // A chance of 1 makes the cower roll always succeed. It is put back to 0.4 in finally
            // so other tests see the default.
            LowProfile.CowerChance.Value = 1f;
            try
            {
                // A Flee goal asking for RunAway gets Cowering instead. A non-Flee goal or an
                // enforcer keeps RunAway.
                Assert.Same(cowering, World.Witness.ai.CreateNewAction(flee, runAway).preset);
                var patrol = new NewAIGoal { preset = new AIGoalPreset { name = "Patrol" } };
                Assert.Same(runAway, World.Target.ai.CreateNewAction(patrol, runAway).preset);
                World.Other.isEnforcer = true;
                Assert.Same(runAway, World.Other.ai.CreateNewAction(flee, runAway).preset);
            }
            finally { LowProfile.CowerChance.Value = 0.4f; }
        }

        [Fact]
        public void D13_Fines_are_rounded_clamped_and_only_positive_ones_cut()
        {
            Game.NewCity();
            World.Install("Low Profile");
            Game.Frames(60);
            // 101 x 0.75 = 75.75 gives 76, so fines are rounded to nearest and not truncated.
            Assert.Equal(76, new StatusController.StatusCount { finePerCount = 101 }.GetPenaltyAmount());   // 75.75
            // A cut of 2 gives 50 x (1 - 2) = -50, which is clamped to 0.
            LowProfile.FineCut.Value = 2f;
            try { Assert.Equal(0, new StatusController.StatusCount { finePerCount = 50 }.GetPenaltyAmount()); }
            finally { LowProfile.FineCut.Value = 0.25f; }
            // A negative fine passes through uncut.
            Assert.Equal(-4, new StatusController.StatusCount { finePerCount = -4 }.GetPenaltyAmount());
        }

        [Fact]
        public void D15_A_settings_file_changed_while_playing_is_read_once_it_stops_changing()
        {
            Game.NewCity();
            var path = Path.Combine(Game.ConfigDir, "alnotra.sod.diskpack.cfg");
            // Only the file on disk changes here. The in-memory value stays 0.25 until the watcher
            // reads it.
            File.WriteAllText(path, File.ReadAllText(path).Replace("ThrowLift = 0.25", "ThrowLift = 0.5"));
            var stamp = DateTime.UtcNow.AddMinutes(1);
            // While the stamp keeps moving the file is not read.
            for (int i = 0; i < 200; i++)
            {
                // Each frame moves the write stamp on by a second, so for 200 frames the file
                // never looks settled.
                File.SetLastWriteTimeUtc(path, stamp.AddSeconds(i));
                Game.Frames(1);
            }
            Assert.Equal(0.25f, DeadliftThrowSettings.Lift.Value);
            // After 120 frames with no new stamp the file is read and the new value applied.
            Game.Frames(120);
            Assert.Equal(0.5f, DeadliftThrowSettings.Lift.Value);
            Assert.True(Game.Logged("[CONFIG] settings changed while playing: Deadlift/ThrowLift"));
            // The reload keeps the file's edited value instead of writing the old one back.
            Assert.Contains("ThrowLift = 0.5", File.ReadAllText(path));
            DeadliftThrowSettings.Lift.Value = 0.25f;
        }
    }
}
