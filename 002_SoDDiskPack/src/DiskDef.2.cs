namespace SoDDiskPack
{
    // The definition of one sync disk.
    public class DiskDef
    {
        public string Key;
        /// <summary>
        /// Enabled is true unless set otherwise.
        /// </summary>
        public bool Enabled = true;
        public string DiskName;
        public string EffectName;
        public string EffectDesc;
        public SyncDiskPreset.Effect Effect;
        public float Value;
        public int Price;
        public SyncDiskPreset.Rarity Rarity;
        public SyncDiskPreset.Manufacturer Manufacturer;
        /// <summary>
        /// SaleLocations, TierDescs, TierEffects and TierValues are plain arrays, one entry per
        /// location or tier.
        /// </summary>
        public string[] SaleLocations;
        public string[] TierDescs;
        public SyncDiskPreset.UpgradeEffect[] TierEffects;
        public float[] TierValues;
        public SyncDiskPreset.Effect SideEffect;
        public float SideValue;
        public string SideName;
        public string SideDesc;
        public bool TiersInCode;
        public bool Retired;
    }
}
