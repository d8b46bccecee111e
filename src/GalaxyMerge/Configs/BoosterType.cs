namespace GalaxyMerge.Configs
{
    // Parsed from the sheet by name and serialized as int in the config assets: append only.
    public enum BoosterType
    {
        Gold,
        Gems,
        Aircrafts,
        Damage,
        FireRate,
        CritChance,
        CritAmount,
        GoldRevenue,
        AircraftGoldDiscount
    }
}
