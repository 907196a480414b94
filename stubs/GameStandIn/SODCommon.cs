// Stand-in for the SOD.Common library (custom dialog options and sync disks) and for the
// DialogUIRework mod's TabbedDialogUI. Only what the plug-ins call, under the library's own names.
using System;
using System.Collections.Generic;
using System.Linq;
using SOD.Common.Helpers;
using SOD.Common.Helpers.DialogObjects;

namespace SOD.Common
{
    public static class Lib
    {
        public static Dialogs Dialogs { get; } = new();
        public static SyncDisks SyncDisks { get; } = new();
    }
}

namespace SOD.Common.Helpers.DialogObjects
{
    public interface IDialogLogic
    {
        bool IsDialogShown(DialogPreset preset, Citizen saysTo, SideJob jobRef);
        DialogController.ForceSuccess ShouldDialogSucceedOverride(DialogController instance, EvidenceWitness.DialogOption dialog, Citizen saysTo, NewNode where, Actor saidBy);
        void OnDialogExecute(DialogController instance, Citizen saysTo, Interactable saysToInteractable, NewNode where, Actor saidBy, bool success, NewRoom roomRef, SideJob jobRef);
    }

    public sealed class CustomDialog
    {
        internal CustomDialog(DialogPreset preset, IDialogLogic logic) { Preset = preset; Logic = logic; }
        public DialogPreset Preset { get; }
        public IDialogLogic Logic { get; }
    }

    public sealed class DialogBuilder
    {
        private string text = "";
        private Action<DialogPreset> modify;
        private IDialogLogic logic;

        public DialogBuilder SetText(string text) { this.text = text; return this; }
        public DialogBuilder ModifyDialogOptions(Action<DialogPreset> modify) { this.modify += modify; return this; }
        public DialogBuilder SetDialogLogic(IDialogLogic logic) { this.logic = logic; return this; }

        public CustomDialog CreateAndRegister()
        {
            var preset = new DialogPreset { name = text };
            modify?.Invoke(preset);
            var dialog = new CustomDialog(preset, logic);
            Dialogs.Registered.Add(dialog);
            return dialog;
        }
    }
}

namespace SOD.Common.Helpers
{
    public sealed class Dialogs
    {
        internal static readonly List<CustomDialog> Registered = new();

        public DialogBuilder Builder() => new();

        /// <summary>The citizen says the text.</summary>
        public void Speak(Citizen citizen, string text, bool endsConversation) => citizen.speechController.said.Add(text);
    }

    public sealed class SyncDisk
    {
        internal SyncDisk(SyncDiskPreset preset, string[] saleLocations) { Preset = preset; SaleLocations = saleLocations; }
        public SyncDiskPreset Preset { get; }
        public string[] SaleLocations { get; }
    }

    public sealed class SyncDiskBuilder
    {
        private const int CustomEffects = 1000;
        private static int nextId;
        private readonly SyncDiskPreset preset;
        private readonly List<string> sales = new();
        private int effects;

        internal SyncDiskBuilder(string name, string pluginGuid)
        {
            preset = new SyncDiskPreset { name = pluginGuid + "_" + name };
        }

        public SyncDiskBuilder SetPrice(int price) { preset.price = price; return this; }
        public SyncDiskBuilder SetRarity(SyncDiskPreset.Rarity rarity) { preset.rarity = rarity; return this; }
        public SyncDiskBuilder SetManufacturer(SyncDiskPreset.Manufacturer manufacturer) { preset.manufacturer = manufacturer; return this; }

        /// <summary>A main effect of the disk's own, known to the game by its id.</summary>
        public SyncDiskBuilder AddEffect(string name, string description, out int effectId)
        {
            effectId = CustomEffects + ++nextId;
            var effect = (SyncDiskPreset.Effect)effectId;
            switch (++effects)
            {
                case 1: preset.mainEffect1 = effect; preset.mainEffect1Name = name; preset.mainEffect1Description = description; break;
                case 2: preset.mainEffect2 = effect; preset.mainEffect2Name = name; preset.mainEffect2Description = description; break;
                case 3: preset.mainEffect3 = effect; preset.mainEffect3Name = name; preset.mainEffect3Description = description; break;
                default: throw new InvalidOperationException("a sync disk has at most three effects");
            }
            return this;
        }

        /// <summary>The next upgrade of the first effect.</summary>
        public SyncDiskBuilder AddUpgradeOption(string description, out int upgradeId)
        {
            upgradeId = CustomEffects + ++nextId;
            preset.option1UpgradeEffects.Add((SyncDiskPreset.UpgradeEffect)upgradeId);
            preset.option1UpgradeValues.Add(0f);
            preset.option1UpgradeNameReferences.Add(description);
            return this;
        }

        public SyncDiskBuilder AddSideEffect(string name, string description, out int sideEffectId)
        {
            sideEffectId = CustomEffects + ++nextId;
            preset.sideEffect = (SyncDiskPreset.Effect)sideEffectId;
            preset.sideEffectName = name;
            preset.sideEffectDescription = description;
            return this;
        }

        public SyncDiskBuilder AddSaleLocation(params string[] menuPresets) { sales.AddRange(menuPresets); return this; }

        public SyncDisk CreateAndRegister()
        {
            var disk = new SyncDisk(preset, sales.ToArray());
            SyncDisks.Registered.Add(disk);
            if (Toolbox.Instance != null) SyncDisks.Load(Toolbox.Instance, disk);
            return disk;
        }
    }

    public sealed class SyncDisks
    {
        internal static readonly List<SyncDisk> Registered = new();

        public SyncDiskBuilder Builder(string name, string pluginGuid) => new(name, pluginGuid);

        /// <summary>Called as the game's Toolbox starts: every registered disk joins the game's list and its menus.</summary>
        internal static void LoadRegistered(Toolbox toolbox)
        {
            foreach (var disk in Registered) Load(toolbox, disk);
        }

        internal static void Load(Toolbox toolbox, SyncDisk disk)
        {
            if (!toolbox.allSyncDisks.Contains(disk.Preset)) toolbox.allSyncDisks.Add(disk.Preset);
            foreach (var menu in UnityEngine.Resources.FindObjectsOfTypeAll<MenuPreset>())
                if (disk.SaleLocations.Contains(menu.name) && !menu.syncDisks.Contains(disk.Preset))
                    menu.syncDisks.Add(disk.Preset);
        }
    }
}

namespace DialogUIRework
{
    public static class TabbedDialogUI
    {
        public static readonly Dictionary<string, List<string>> Tabs = new();

        public static void AddIDs(string tab, string[] ids)
        {
            if (!Tabs.TryGetValue(tab, out var list)) Tabs[tab] = list = new();
            list.AddRange(ids);
        }
    }
}
