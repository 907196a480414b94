namespace SoDDiskPack
{
    // ---------------------------------------------------------------------
    // One plain disk definition.
    // ---------------------------------------------------------------------
    public class DiskDef
    {
        public string Key;
        public string DiskName;
        public string EffectName;
        public string EffectDesc;
        // Untiered disks.
        public SyncDiskPreset.Effect Effect;
        public float Value;
        public int Price;
        public SyncDiskPreset.Rarity Rarity;
        public SyncDiskPreset.Manufacturer Manufacturer;
        public string[] SaleLocations;       // where the disk is sold
        // Tiered disks.
        public string[] TierDescs;
        public SyncDiskPreset.UpgradeEffect[] TierEffects;   // per-tier effect override
        public float[] TierValues;
        /// <summary>
        /// The side effect is a second effect with its own value, name and description.
        /// </summary>
        public SyncDiskPreset.Effect SideEffect;
        public float SideValue;
        public string SideName;
        public string SideDesc;
        /// <summary>
        /// Enabled starts true and the other flags start false, so a definition only needs to set
        /// what differs.
        /// </summary>
        public bool Enabled = true;
        public bool TiersInCode;        // tiers come from an effect class, not TierValues
        public bool Retired;
    }
}
