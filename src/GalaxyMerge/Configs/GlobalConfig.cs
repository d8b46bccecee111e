/*
 * Holds game-wide tuning values as one serializable Config record: starting gold and gems as
 * SerializedBigInteger, version and contact strings, and numeric settings for waves, bosses,
 * crits, offline earnings, boosters, gem prices and upgrades.
 */
using GalaxyMerge.Model;
namespace GalaxyMerge.Configs
{
    [System.Serializable]
    public class GlobalConfig : Config
    {
        public bool ProVersion;
        public SerializedBigInteger StartGold;
        public SerializedBigInteger StartGems;
        public int Version;
        public string ApplicationVersion;
        public string ContactEmail;

        /// <summary>
        /// Each initializer is the value a fresh instance starts with; serialized data loaded into
        /// the object replaces it.
        /// </summary>
        public float BossCooldown = 30;
        public float WaveStartDelay = 3;
        public float WaveMultiplier = 2.5f;
        public float WaveMultiplierX = 3f;
        public float MaxCritChanceValue = 1f;
        public float MaxCritAmountValue = 10;
        public int AircraftForAdCooldown = 5;
        public float FreeDropFrequency = 25;
        public int OfflineEarningsGemDoublePrice = 2;
        public int OfflineEarningsGemDoubleMultiplier = 3;
        /// <summary>
        /// The delay is counted in minutes but the cap in hours, so the defaults give 60 minutes
        /// and 4 hours.
        /// </summary>
        public int OfflineEarningsDelayMinutes = 60;
        public int OfflineEarningsMaxHours = 4;
        public float OfflineEarningsMultiplier = 0.5f;
        public int FreeUpgradeGemPrice = 2;
        public int FreeUpgradeFrequency = 2;
        public int FreeUpgradeLevelsAmount = 2;
        public float DamageBoosterAdTime = 30;
        public float DamageBoosterGemTime = 120;
        public float DamageBoosterMultiplyTime = 120;
        public int DamageBoosterGemPrice = 3;
        public int AdditionalAircraftGemPrice = 1;
        public float AircraftSellingPercentage = 0.2f;
        public float BoosterFloatingDuration = 5;
        public float BoosterSpawnFrequency = 60;
        public int MaxLevel = 15;
        public int ShopOpensToShowInterstitial = 3;
        public float TutorBossHP = 30;
    }
}
