/*
 * Judges whether a person fits the clues ticked on a card. IsName and IsClue classify evidence
 * keys. Fits compares a candidate with the target one key at a time, using names, descriptors,
 * employer building and home. It returns false at the first key that differs. Small helpers handle
 * string comparison, initials, facial features and workplace lookup.
 */
using System;
using System.Collections.Generic;

namespace SoDDiskPack
{
    internal static class ThumbscrewsMatch
    {
        // A part of the person's name.
        internal static bool IsName(Evidence.DataKey k)
        {
            return k == Evidence.DataKey.name || k == Evidence.DataKey.firstName
                || k == Evidence.DataKey.surName || k == Evidence.DataKey.fullName;
        }

        // A ticked field about the person's name, looks or whereabouts.
        internal static bool IsClue(Evidence.DataKey k)
        {
            if (IsName(k)) return true;
            switch (k)
            {
                case Evidence.DataKey.descriptors:
                case Evidence.DataKey.bodyType:
                case Evidence.DataKey.voice:
                case Evidence.DataKey.expression:
                case Evidence.DataKey.accessory:
                case Evidence.DataKey.clothing:
                case Evidence.DataKey.features:
                case Evidence.DataKey.eyes:
                case Evidence.DataKey.hair:
                case Evidence.DataKey.gender:
                case Evidence.DataKey.home:
                case Evidence.DataKey.business:
                case Evidence.DataKey.sleep:
                case Evidence.DataKey.routine:
                case Evidence.DataKey.residence:
                case Evidence.DataKey.dayLocations:
                case Evidence.DataKey.findLocations:
                case Evidence.DataKey.recentSightings:
                    return true;
                default:
                    return false;
            }
        }

        // Everything the card's clue keys show about the target is true of who as well. Homes are
        // judged only for a partner; a key with nothing to compare rules nobody out.
        internal static bool Fits(Human who, Human target, List<Evidence.DataKey> clues, bool partner)
        {
            // A person always fits themself by reference, which lets the dialog add the target to
            // its own pool regardless of clues.
            if (who == target) return true;
            Descriptors d = who.descriptors, t = target.descriptors;
            foreach (var k in clues)
            {
                bool ok;
                switch (k)
                {
                    case Evidence.DataKey.firstName: ok = Same(who.GetFirstName(), target.GetFirstName()); break;
                    case Evidence.DataKey.surName: ok = Same(who.GetSurName(), target.GetSurName()); break;
                    case Evidence.DataKey.fullName: ok = Same(who.GetCitizenName(), target.GetCitizenName()); break;
                    // Matches on first initial plus surname: Ann Lee and Alan Lee both give A and
                    // Lee, so Alan fits a target named Ann.
                    case Evidence.DataKey.name: ok = Initial(who) == Initial(target) && Same(who.GetSurName(), target.GetSurName()); break;
                    case Evidence.DataKey.gender: ok = who.gender == target.gender; break;
                    case Evidence.DataKey.descriptors:
                        // Reads as t == null || (d != null && ...): a target without descriptors
                        // passes anyone, while a candidate without them fails when the target has
                        // them.
                        ok = t == null || d != null && d.heightCategory == t.heightCategory && d.build == t.build; break;
                    case Evidence.DataKey.bodyType: ok = t == null || d != null && d.build == t.build; break;
                    case Evidence.DataKey.eyes: ok = t == null || d != null && d.eyeColour == t.eyeColour; break;
                    case Evidence.DataKey.hair:
                        ok = t == null || d != null && d.hairType == t.hairType && d.hairColourCategory == t.hairColourCategory; break;
                    case Evidence.DataKey.features:
                        ok = true;
                        // Every facial feature of the target must appear among the candidate's; a
                        // target with no features passes anyone.
                        for (int i = 0; t?.facialFeatures != null && i < t.facialFeatures.Count; i++)
                            if (d == null || !Has(d, t.facialFeatures[i].feature)) ok = false;
                        break;
                    case Evidence.DataKey.business:
                    case Evidence.DataKey.dayLocations:
                    case Evidence.DataKey.findLocations:
                    case Evidence.DataKey.recentSightings:
                        // All four location keys compare employer buildings; a candidate with no
                        // job fails against a target that has one, since null differs from the
                        // building.
                        ok = Work(target) == null || Work(who) == Work(target); break;
                    case Evidence.DataKey.home:
                    case Evidence.DataKey.residence:
                    case Evidence.DataKey.sleep:
                    case Evidence.DataKey.routine:
                        // When partner is false, home keys always pass.
                        ok = !partner || target.home == null || who.home == target.home; break;
                    // voice, expression, accessory and clothing count as clues in IsClue but reach
                    // this default and rule nobody out.
                    default: ok = true; break;
                }
                if (!ok) return false;
            }
            return true;
        }

        private static bool Same(string a, string b)
        {
            // An empty first string never matches, even against another empty one; otherwise both
            // are trimmed and case is ignored, so " lee" equals "LEE".
            return !string.IsNullOrEmpty(a) && string.Equals(a.Trim(), b?.Trim(),
                StringComparison.OrdinalIgnoreCase);
        }

        private static char Initial(Human h)
        {
            string f = h.GetFirstName();
            // Empty first names map to a space, so two people without first names share an
            // initial.
            return string.IsNullOrEmpty(f) ? ' ' : char.ToUpperInvariant(f[0]);
        }

        private static bool Has(Descriptors d, Descriptors.FacialFeature f)
        {
            var l = d.facialFeatures;
            for (int i = 0; l != null && i < l.Count; i++) if (l[i].feature == f) return true;
            return false;
        }

        private static NewBuilding Work(Human h)
        {
            // A missing link anywhere in the job chain, or an exception while reading it, yields
            // null, which Fits treats as no workplace.
            try { return h.job?.employer?.address?.building; } catch { return null; }
        }
    }
}
