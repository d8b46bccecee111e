/*
 * Editor asset holding the app Id passed to MobileAds.Initialize and the ad units to load.
 */
namespace Swift.Ads
{
    using UnityEngine;

    
    [CreateAssetMenu(menuName = "Ads Config")]
    public class AdsConfig : ScriptableObject
    {
        public string AppId = "YOUR_ADMOB_APP_ID";
        public AdUnit[] AdUnits;

        /// <summary>
        /// Linear scan that returns the first unit of the type, or null when none matches.
        /// </summary>
        public AdUnit GetUnit(AdType type)
        {
            foreach (var unit in AdUnits)
            {
                if (unit.Type == type)
                {
                    return unit;
                }
            }

            return null;
        }
    }
}
