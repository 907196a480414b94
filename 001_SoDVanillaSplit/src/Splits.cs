/*
 * Adds one sync disk per branch of a vanilla disk once the game's Toolbox.Start has filled its
 * disk list. For each Table row, the postfix finds the parent disk by name. Make clones that
 * parent into a disk that carries only the parent's main effect number Branch, with the first
 * Tiers upgrades of that branch. The clone is then appended to the disk list and to every shop
 * menu that already stocks the parent. Parents holds each parent name once.
 */
using System.Linq;
using HarmonyLib;

namespace SoDVanillaSplit;

/// <summary>
/// One disk per branch of a vanilla disk: made from its parent once the Toolbox has loaded the disks.
/// </summary>
[HarmonyPatch(typeof(Toolbox), nameof(Toolbox.Start))]
public static class Splits
{
    internal static readonly SplitDef[] Table =
    {
        new SplitDef { DiskName = "Urbex Blueprints", Parent = "Urbex", Branch = 1, Tiers = 2, Price = 400 },
        new SplitDef { DiskName = "Urbex Addresses", Parent = "Urbex", Branch = 2, Tiers = 2, Price = 400 },
        new SplitDef { DiskName = "Urbex Passcodes", Parent = "Urbex", Branch = 3, Tiers = 2, Price = 400 },
    };

    /// <summary>
    /// This must stay below Table, because static initialisers run in text order and Table would
    /// still be null above it. With the three Urbex rows, Distinct leaves just "Urbex".
    /// </summary>
    internal static readonly string[] Parents = Table.Select(d => d.Parent).Distinct().ToArray();

    private static void Postfix()
    {
        var disks = Toolbox.Instance?.allSyncDisks;
        if (disks == null) return;
        // FindObjectsOfTypeAll also returns loaded assets that sit in no scene, so shop presets
        // are found even when no instance of them exists.
        var menus = UnityEngine.Resources.FindObjectsOfTypeAll<MenuPreset>();
        foreach (var def in Table)
        {
            var parent = disks.FirstOrDefault(d => d != null && d.name == def.Parent);
            if (parent == null) { Plugin.L.LogWarning($"[SPLIT] {def.DiskName}: no parent disk {def.Parent}"); continue; }
            var disk = Make(parent, def);
            disks.Add(disk);
            int sold = 0;
            foreach (var menu in menus)
                if (menu?.syncDisks != null && menu.syncDisks.Contains(parent)) { menu.syncDisks.Add(disk); sold++; }
            Plugin.L.LogInfo($"[SPLIT] {def.DiskName}: branch {def.Branch} of {def.Parent} ({disk.mainEffect1} {disk.mainEffect1Value}), "
                + $"{disk.option1UpgradeEffects.Count} tiers, price {def.Price}, sold in {sold} menus");
        }
    }

    // A copy of the parent whose one main effect is the parent's effect number Branch.
    private static SyncDiskPreset Make(SyncDiskPreset parent, SplitDef def)
    {
        // Instantiate copies the parent's fields and names the copy with a "(Clone)" suffix, which
        // the next line replaces.
        var d = UnityEngine.Object.Instantiate(parent);
        d.name = def.DiskName;
        d.price = def.Price;
        (d.mainEffect1, d.mainEffect1Value, d.mainEffect1Name, d.mainEffect1Description, var ups, var values, var names) = def.Branch switch
        {
            2 => (parent.mainEffect2, parent.mainEffect2Value, parent.mainEffect2Name, parent.mainEffect2Description,
                parent.option2UpgradeEffects, parent.option2UpgradeValues, parent.option2UpgradeNameReferences),
            3 => (parent.mainEffect3, parent.mainEffect3Value, parent.mainEffect3Name, parent.mainEffect3Description,
                parent.option3UpgradeEffects, parent.option3UpgradeValues, parent.option3UpgradeNameReferences),
            _ => (parent.mainEffect1, parent.mainEffect1Value, parent.mainEffect1Name, parent.mainEffect1Description,
                parent.option1UpgradeEffects, parent.option1UpgradeValues, parent.option1UpgradeNameReferences),
        };
        // The chosen branch now sits in slot 1, so the other two effects are cleared. For example,
        // Branch 3 moves mainEffect3 and the option3 lists into slot 1, and any Branch other than
        // 2 or 3 keeps branch 1.
        d.mainEffect2 = d.mainEffect3 = SyncDiskPreset.Effect.none;
        d.mainEffect2Value = d.mainEffect3Value = 0f;
        // Take keeps at most Tiers upgrades, which is 2 for every row, or fewer when the parent's
        // list is shorter. The new lists are separate objects from the parent's lists.
        d.option1UpgradeEffects = new(ups.Take(def.Tiers));
        d.option1UpgradeValues = new(values.Take(def.Tiers));
        d.option1UpgradeNameReferences = new(names.Take(def.Tiers));
        d.option2UpgradeEffects = new();
        d.option2UpgradeValues = new();
        d.option2UpgradeNameReferences = new();
        d.option3UpgradeEffects = new();
        d.option3UpgradeValues = new();
        d.option3UpgradeNameReferences = new();
        return d;
    }
}
