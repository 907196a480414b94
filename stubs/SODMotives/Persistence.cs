// Stand-in for the SOD Motives mod: only the note lookup that SoDVanillaSplit's MotivesCompat patches.
using System.Runtime.CompilerServices;

namespace SODMotives
{
    public static class Persistence
    {
        /// <summary>The mod's own search: the city's interactable with this id, or null.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Interactable FindInteractable(CityData city, int id)
        {
            var list = city?.interactableDirectory;
            for (int i = 0; list != null && i < list.Count; i++)
                if (list[i] != null && list[i].id == id) return list[i];
            return null;
        }
    }
}
