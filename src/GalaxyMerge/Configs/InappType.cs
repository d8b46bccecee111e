namespace GalaxyMerge.Configs
{
    // Serialized as int in the config assets: append only.
    public enum InappType
    {
        Gems,
        NoAds,
        Gift
    }
}
