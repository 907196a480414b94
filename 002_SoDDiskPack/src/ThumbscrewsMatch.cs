using System;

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

        private static bool Same(string a, string b)
        {
            // An empty or null first string never matches. Comparison ignores case and surrounding
            // spaces.
            return !string.IsNullOrEmpty(a) && string.Equals(a.Trim(), b?.Trim(),
                StringComparison.OrdinalIgnoreCase);
        }

        private static char Initial(Human h)
        {
            string f = h.GetFirstName();
            // A missing first name gives a space.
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
            // Any break in the job, employer, address or building chain gives null.
            try { return h.job?.employer?.address?.building; } catch { return null; }
        }
    }
}
