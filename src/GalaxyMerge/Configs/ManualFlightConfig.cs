/*
 * Serializable config whose damage and fire-rate multipliers default to 1.5 and 2.
 */
namespace GalaxyMerge.Configs
{
	[System.Serializable]
	public class ManualFlightConfig : Config
	{
		public float DamageMultiplier = 1.5f;
        public float FireRateMultiplier = 2f;
    }
}
