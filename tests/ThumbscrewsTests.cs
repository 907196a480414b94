/*
 * Drives the Thumbscrews dialog end to end. Show puts a photo on the active case and clicks it
 * while talking to a witness. Press runs the "Think harder" option and returns what the witness
 * said. The tests check which acquaintance is named from the card's keys, the fixed replies for
 * edge cases, weighting by how well each person is known, and where and how often a named person
 * is pinned.
 */
using System.Linq;
using Host;
using SoDDiskPack;
using UnityEngine;
using Xunit;
using Key = Evidence.DataKey;

namespace SoDMods.Tests
{
    public class ThumbscrewsTests
    {
        private static Case Board => CasePanelController.Instance.activeCase;
        private static DialogPreset Option => Resources.FindObjectsOfTypeAll<DialogPreset>().First(p => p.msgID == ThumbscrewsDialog.MsgId);

        // The player shows the witness a photo on the board whose card shows these keys.
        private static void Show(Human witness, Human whom, params Key[] card)
        {
            // The photo click acts on whoever the player is talking to, so this must be set before
            // the click.
            InteractionController.Instance.talkingTo = witness.interactable;
            // Clearing ties then merging makes the card show exactly the keys passed.
            whom.evidenceEntry.ties.Clear();
            whom.evidenceEntry.MergeKeys(card);
            var element = new Case.CaseElement { id = "photo:" + whom.humanID };
            element.dk.Add(Key.photo);
            Board.caseElements.Add(element);
            var button = new GameObject("Photo").AddComponent<PhotoSelectButtonController>();
            button.citizen = whom;
            button.element = element;
            button.OnLeftClick();
        }

        // The player picks "Think harder"; the witness's answer.
        private static string Press(Citizen witness)
        {
            // The reply is read by index from the count taken before, so earlier lines are never
            // mistaken for it.
            int before = witness.speechController.said.Count;
            DialogController.Instance.ExecuteDialog(Option, witness);
            return witness.speechController.said[before];
        }

        [Fact]
        public void D14_A_pressed_witness_names_an_acquaintance_who_fits_the_card()
        {
            Game.NewCity();
            World.Install("Thumbscrews");
            var w = World.Witness;
            var other = World.Other;
            World.Know(w, other, 0.5f);
            World.Know(w, World.AddCitizen(5, "Dina", "Vale", new Vector3(12f, 0f, 0f)), 1f);
            // The beard and the target's job make Other the only acquaintance who fits features
            // plus business.
            other.descriptors.facialFeatures.Add(new Descriptors.FacialFeaturesSetting { feature = Descriptors.FacialFeature.Beard });
            other.job = World.Target.job;

            Show(w, World.Target, Key.photo, Key.features, Key.business);
            // The click alone gets the not-enough-info reply, which is what offers the option.
            Assert.Equal(PhotoSelectButtonController.NotEnoughInfo, w.speechController.said.Last());
            Assert.Contains(Option, DialogController.Instance.GetOptions(w));
            Assert.Equal("Alright, alright! Sounds like Otto Marsh.", Press(w));
            Assert.Contains(other, w.revealedSightings);
            var pinned = Board.caseElements.Last();
            Assert.Equal(other.evidenceEntry.evID, pinned.id);
            // The named person is pinned at (260, 0).
            Assert.Equal(260f, pinned.v.x, 3);
            Assert.Equal(0f, pinned.v.y, 3);
            // Once used, the option is no longer offered.
            Assert.DoesNotContain(Option, DialogController.Instance.GetOptions(w));
        }

        [Fact]
        public void D14_Replies_for_too_few_clues_a_name_nobody_self_the_player_and_a_stale_card()
        {
            Game.NewCity();
            World.Install("Thumbscrews");
            var w = World.Witness;
            Show(w, World.Target, Key.photo, Key.features);
            // Features alone are too few clues.
            Assert.Equal("Ease up! That could be half the city.", Press(w));

            World.Know(w, World.AddCitizen(6, "Tom", "Hart", new Vector3(0f, 0f, 5f)), 0.3f);
            // The first name alone is enough: Tom Hart shares the target's first name.
            Show(w, World.Target, Key.photo, Key.firstName);
            Assert.Equal("Alright, alright! Sounds like Tom Hart.", Press(w));

            // Nobody the witness knows shares the surname, so the witness denies knowing anyone.
            Show(w, World.Target, Key.photo, Key.surName);
            Assert.Equal("I swear, I don't know anyone like that!", Press(w));

            Show(w, w, Key.photo, Key.features, Key.business);
            Assert.Equal("Are you serious? That's me.", Press(w));

            Show(w, Player.Instance, Key.photo, Key.features, Key.business);
            Assert.Equal("Is this a joke? That's you.", Press(w));

            Show(w, World.Target, Key.photo, Key.features, Key.business);
            // Stepping 121 seconds makes the card stale, so the option disappears and a forced
            // press gets the stale reply.
            UnityEngine.Frames.Step(1, 121f);
            Assert.DoesNotContain(Option, DialogController.Instance.GetOptions(w));
            Assert.Equal("Who are we talking about again?", Press(w));
        }

        [Fact]
        public void D14_The_pick_is_weighted_by_how_well_the_witness_knows_each()
        {
            Game.NewCity();
            World.Install("Thumbscrews");
            var w = World.Witness;
            // Lee's weight of 0 is raised to a floor of 0.05 against Hal's 1, so Hal is expected
            // about 40 / 1.05, roughly 38 times. The upper bound of 39 shows Lee still gets
            // picked.
            World.Know(w, World.AddCitizen(7, "Lee", "Reed", new Vector3(0f, 0f, 5f)), 0f);
            World.Know(w, World.AddCitizen(8, "Hal", "Reed", new Vector3(0f, 0f, 6f)), 1f);
            // A fixed seed makes the 40 picks repeatable.
            Random.InitState(7);
            int hal = 0;
            for (int i = 0; i < 40; i++)
            {
                Show(w, World.Target, Key.photo, Key.surName);
                if (Press(w).Contains("Hal Reed")) hal++;
            }
            Assert.InRange(hal, 32, 39);   // 1 against a floor of 0.05
        }

        [Fact]
        public void D14_A_person_named_from_a_photo_is_pinned_to_a_free_spot_once()
        {
            Game.NewCity();
            var w = World.Witness;
            World.Know(w, World.Target, 1f);
            // A clue already sits at (260, 0), so the pin has to go somewhere else.
            Board.caseElements.Add(new Case.CaseElement { id = "clue", v = new Vector2(260f, 0f) });
            Show(w, World.Target, Key.photo);
            Assert.Equal(PhotoSelectButtonController.Recognised, w.speechController.said.Last());
            var pinned = Board.caseElements.Last();
            Assert.Equal(World.Target.evidenceEntry.evID, pinned.id);
            // The new pin must be at least 260 from every other element.
            Assert.All(Board.caseElements.Take(Board.caseElements.Count - 1), e => Assert.True(Vector2.Distance(e.v, pinned.v) >= 260f));

            int count = Board.caseElements.Count;
            // A second show adds only its photo element, because the named person is already on
            // the case.
            Show(w, World.Target, Key.photo);
            Assert.Equal(count + 1, Board.caseElements.Count);   // only the photo shown
            Assert.True(Game.Logged("[THUMBSCREWS] Tom Reed named, already on Murder at the Tower"));
        }
    }
}
