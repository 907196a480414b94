/*
 * Checks the pack's body-handling disks against the host city. Each test starts a fresh city with
 * Game.NewCity, installs a disk by name through World.Install, and then acts on the player, a
 * citizen's ragdoll or a drag. It steps frames with Game.Frames and checks speeds, part
 * velocities, offered actions or lines found by Game.Logged. Settings that a test changes, such as
 * NewDisks.DeadliftTiers and DeadliftThrowSettings.Speed, are put back in a finally block so later
 * tests see the defaults. Drags that a test begins are cancelled and given a frame to end.
 */
using System.Linq;
using Host;
using SoDDiskPack;
using UnityEngine;
using Xunit;
using Key = InteractablePreset.InteractionKey;

namespace SoDMods.Tests
{
    public class BodyTests
    {
        /// <summary>
        /// Returns every Rigidbody under the citizen. For World's citizens these are the three
        /// ragdoll parts in the order they were made: Hips, Chest, Head. So index 0 is the part
        /// that World.Drag holds, and D11 relies on that.
        /// </summary>
        private static Rigidbody[] Parts(Human h) => h.GetComponentsInChildren<Rigidbody>();

        [Fact]
        public void D6_Prowler_raises_the_crouch_walk_and_puts_it_back()
        {
            Game.NewCity();
            World.Install("Prowler");
            var player = Player.Instance;
            player.isCrouched = true;
            // The speed is read only after a frame passes, so the test expects the disk to apply
            // crouch changes in a per-frame update rather than at the moment isCrouched is set.
            Game.Frames(1);
            Assert.Equal(3.5f, player.fps.m_WalkSpeed, 3);
            player.isCrouched = false;
            Game.Frames(1);
            Assert.Equal(2f, player.fps.m_WalkSpeed, 3);
        }

        [Fact]
        public void D7_Fractured_Tranquility_hits_harder_and_pushes_a_body_the_player_knocks_out()
        {
            Game.NewCity();
            World.Install("Fractured Tranquility");
            World.Target.RecieveDamage(2f, Player.Instance, new Vector3(1f, 0f, 0f), 1f);
            Assert.True(World.Target.ai.ko);
            // The hit's force (x1.5 on the damage, x1.5 on the knock-out), then the push two steps later.
            Assert.All(Parts(World.Target), rb => Assert.Equal(2.25f, rb.velocity.x, 3));
            Game.Frames(1);
            // One frame after the knock-out, no part has any vertical speed yet, so the push must
            // land on the second frame and not the first.
            Assert.All(Parts(World.Target), rb => Assert.Equal(0f, rb.velocity.y));
            Game.Frames(1);
            // The push is the direction (1, 0.25, 0) scaled to length 2. That gives about (1.940,
            // 0.485, 0), so each part should end near 4.190 on x and 0.485 on y.
            var push = new Vector3(1f, 0.25f, 0f).normalized * 2f;
            Assert.All(Parts(World.Target), rb => Assert.Equal(2.25f + push.x, rb.velocity.x, 3));
            Assert.All(Parts(World.Target), rb => Assert.Equal(push.y, rb.velocity.y, 3));

            // A knock-out from anyone else keeps the game's force and gets no push.
            World.Other.RecieveDamage(2f, World.Witness, new Vector3(1f, 0f, 0f), 1f);
            Game.Frames(2);
            // A force of 1 along x stays exactly (1, 0, 0) after two frames. This shows the 1.5
            // factors and the push are tied to the player being the attacker.
            Assert.All(Parts(World.Other), rb => Assert.Equal(new Vector3(1f, 0f, 0f), rb.velocity));
        }

        [Fact]
        public void D8_Deadlift_raises_the_drag_speed_while_dragging()
        {
            Game.NewCity();
            // The tier is set as a string before installing. The expected speeds, walk 4 and run
            // 8, hold for tier "2" only, and the finally block puts back "1".
            NewDisks.DeadliftTiers.Value = "2";
            try
            {
                World.Install("Deadlift");
                var drag = World.Drag(World.Target);
                Game.Frames(1);
                Assert.Equal(4f, Player.Instance.fps.m_WalkSpeed, 3);
                Assert.Equal(8f, Player.Instance.fps.m_RunSpeed, 3);
                drag.CancelDrag();
                Game.Frames(1);
                Assert.Equal(2f, Player.Instance.fps.m_WalkSpeed, 3);
            }
            finally { NewDisks.DeadliftTiers.Value = "1"; }
        }

        [Fact]
        public void D9_Throw_is_offered_while_dragging_and_a_knocked_out_body_offers_Drag()
        {
            Game.NewCity();
            World.Install("Deadlift");
            var target = World.Target;
            target.ai.SetKO(true, Vector3.zero, 0f);
            target.interactable.UpdateCurrentActions();
            // The preset lists Talk before Drag, yet a knocked-out body is expected to offer Drag
            // on Primary once its actions are refreshed.
            Assert.Equal("Drag", target.interactable.currentActions[Key.Primary].currentAction.interactionName);
            Assert.True(Game.Logged("Tom Reed is knocked out: Drag offered on Primary"));

            var drag = World.Drag(target);
            var other = World.Other.interactable;
            other.UpdateCurrentActions();
            var throwAction = other.currentActions[Key.Secondary].currentAction;
            Assert.Equal("Throw", throwAction.interactionName);
            // Choosing Throw on another citizen is expected to record nothing on that
            // interactable. Instead it raises DeadliftPrompt.Requested, so the throw goes through
            // the prompt and not through the interaction itself.
            other.OnInteraction(throwAction, Player.Instance, false, 0f);
            Assert.Empty(other.performed);
            Assert.True(DeadliftPrompt.Requested);
            drag.CancelDrag();
            Game.Frames(1);
        }

        [Fact]
        public void D10_The_prompt_or_the_button_throws_the_dragged_body()
        {
            Game.NewCity();
            World.Install("Deadlift");
            var target = World.Target;
            target.ai.SetKO(true, Vector3.zero, 0f);
            World.Drag(target);
            Game.Frames(1);
            var other = World.Other.interactable;
            other.UpdateCurrentActions();
            other.OnInteraction(other.currentActions[Key.Secondary].currentAction, Player.Instance, false, 0f);
            // Two frames are allowed for the throw: the drag is expected to be cleared and every
            // part to carry the throw velocity.
            Game.Frames(2);
            Assert.Null(InteractionController.Instance.currentlyDragging);
            Assert.True(Game.Logged("[DEADLIFT] threw Tom Reed at 7.0 m/s"));
            // The direction (0, 0.25, 1) scaled to 7 gives about (0, 1.698, 6.791), which every
            // part must match.
            var expected = new Vector3(0f, 0.25f, 1f).normalized * 7f;
            Assert.All(Parts(target), rb => Assert.Equal(expected, rb.velocity));

            // The ThrowButton action throws too, and the game's throwing power adds to the speed.
            UpgradesController.Instance.InstallSyncDisk(new SyncDiskPreset { name = "Strong Arm",
                mainEffect1 = SyncDiskPreset.Effect.throwingPower, mainEffect1Value = 3f }, 1);
            World.Drag(target);
            Game.Frames(1);
            InputController.Instance.Press("Secondary");
            Game.Frames(1);
            Assert.True(Game.Logged("[DEADLIFT] threw Tom Reed at 10.0 m/s"));
        }

        [Fact]
        public void D10_No_throw_at_speed_0_nor_in_the_frame_the_drag_began()
        {
            Game.NewCity();
            World.Install("Deadlift");
            World.Target.ai.SetKO(true, Vector3.zero, 0f);
            var drag = World.Drag(World.Target);
            // The press comes in the same frame the drag began, so it must not throw, and the same
            // drag object must still be held.
            InputController.Instance.Press("Secondary");
            Game.Frames(1);
            Assert.Same(drag, InteractionController.Instance.currentlyDragging);

            DeadliftThrowSettings.Speed.Value = 0f;
            try
            {
                var other = World.Other.interactable;
                other.UpdateCurrentActions();
                // With the speed at 0, Throw is no longer offered and the citizen's own Talk
                // action stays on Secondary.
                Assert.Equal("Talk", other.currentActions[Key.Secondary].currentAction.interactionName);
                InputController.Instance.Press("Secondary");
                Game.Frames(2);
                Assert.Same(drag, InteractionController.Instance.currentlyDragging);
                Assert.False(Game.Logged("[DEADLIFT] threw"));
            }
            finally
            {
                // Puts the default speed of 7 back and ends the drag, so later tests start with
                // nothing dragged.
                DeadliftThrowSettings.Speed.Value = 7f;
                drag.CancelDrag();
                Game.Frames(1);
            }
        }

        // Puts the body at rest in mid air beside a shelf.
        private static Collider Strand(Human h)
        {
            foreach (var rb in Parts(h))
            {
                rb.position = new Vector3(20f, 5f, 0f);
                rb.velocity = Vector3.zero;
            }
            var shelf = new GameObject("Shelf").AddComponent<Collider>();
            shelf.gameObject.layer = LayerMask.NameToLayer("Interactables");
            shelf.transform.position = new Vector3(20.6f, 5f, 0f);
            shelf.size = new Vector3(0.4f, 0.4f, 0.4f);
            return shelf;
        }

        [Fact]
        public void D10_A_body_let_go_on_the_floor_is_left_and_one_thrown_into_mid_air_is_freed()
        {
            Game.NewCity();
            World.Install("Deadlift");
            var target = World.Target;
            target.ai.SetKO(true, Vector3.zero, 0f);
            var drag = World.Drag(target);
            Game.Frames(1);
            drag.CancelDrag();
            // After the drag is cancelled on the floor, 80 frames pass and no let-go report is
            // expected, because a body at rest on the ground is left alone.
            Game.Frames(80);
            Assert.False(Game.Logged("let go after a drag"));

            World.Drag(target);
            Game.Frames(1);
            InputController.Instance.Press("Secondary");
            Game.Frames(5);
            var shelf = Strand(target);
            Game.Frames(80);
            Assert.True(Game.Logged("[DEADLIFT] Tom Reed stopped in mid air"));
            // A body that is knocked out but alive is expected to be freed from the one shelf and
            // not pushed.
            Assert.True(Game.Logged("freed the knocked-out citizen from 1 object(s), no push"));
            Assert.All(Parts(target), rb => Assert.True(Physics.GetIgnoreCollision(rb.GetComponent<Collider>(), shelf)));
        }

        [Fact]
        public void D10_A_dead_body_let_go_in_mid_air_is_reported_freed_and_pushed_down()
        {
            // No disk is installed in this test, yet the [DEADLIFT] let-go report is still
            // expected. This shows the watch on dropped bodies runs without Deadlift.
            Game.NewCity();
            var target = World.Target;
            target.isDead = true;
            target.ai.SetKO(true, Vector3.zero, 0f);
            var drag = World.Drag(target);
            Game.Frames(1);
            Strand(target);
            drag.CancelDrag();
            Game.Frames(2);
            // Clearing the parts' velocities two frames after release makes the body rest where it
            // was stranded. That gives the 0.0 m settle and the downward push of -1.5 on y.
            foreach (var rb in Parts(target)) rb.velocity = Vector3.zero;
            Game.Frames(80);
            Assert.True(Game.Logged("[DEADLIFT] Tom Reed let go after a drag settled 0.0 m lower, in mid air"));
            Assert.True(Game.Logged("freed the body from 1 object(s), pushed down"));
            Assert.All(Parts(target), rb => Assert.Equal(-1.5f, rb.velocity.y, 3));
        }

        [Fact]
        public void D11_Easy_drag_lightens_the_trailing_parts_and_makes_them_slick_until_let_go()
        {
            Game.NewCity();
            var target = World.Target;
            target.ai.SetKO(true, Vector3.zero, 0f);
            var drag = World.Drag(target);
            Game.Frames(1);
            var parts = Parts(target);
            Assert.Equal(0f, parts[0].velocity.y);
            // The trailing parts are expected to gain 9.81 × 0.6 × 0.02 ≈ 0.1177 upward in one
            // frame, while the held Hips part stays at 0. The lift is 60 percent of gravity over
            // one 0.02 s step.
            Assert.All(parts.Skip(1), rb => Assert.Equal(9.81f * 0.6f * 0.02f, rb.velocity.y, 4));
            Assert.All(parts, rb => Assert.Equal(0f, rb.GetComponent<Collider>().sharedMaterial.dynamicFriction));
            drag.CancelDrag();
            Game.Frames(1);
            // After the drag is cancelled, the frictionless material is removed entirely, leaving
            // sharedMaterial null instead of restoring another material.
            Assert.All(parts, rb => Assert.Null(rb.GetComponent<Collider>().sharedMaterial));
            Assert.True(Game.Logged("[EASYDRAG] let go of Tom Reed"));
        }
    }
}
