/*
 * Where an ad was shown; the names go to analytics.
 */
public enum AdPlaces
{
    None,
    Home,
    Interstitial,
    AdditionalAircraft,
    DamageBooster,
    FreePlaneUpgrade,
    TimeBooster,
    Timewarp
}
