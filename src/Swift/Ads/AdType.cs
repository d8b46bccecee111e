namespace Swift.Ads
{
    // Serialized by index in AdsConfig.AdUnits: append only.
    public enum AdType
    {
        Banner,
        Interstitial,
        Rewarded
    }
}
