/*
 * Serializable definition of one upgrade: its type, big-integer base price and gold price
 * multiplier, display text, icon, level cap, multiplier range, and arrays of prices and
 * multipliers.
 */
using GalaxyMerge.Model;
using GalaxyMerge.Utils;
using UnityEngine;

namespace GalaxyMerge.Configs
{
	[System.Serializable]
	public class UpgradeConfig : Config
	{
		public UpgradeType UpgradeType;
		public SerializedBigInteger BasePrice;
		public SerializedBigInteger GoldPriceMultiplier;
		public string Name;
		public string Description;
		public Sprite Icon;
		public int MaxLevel;
		public FloatRange MultiplierRange;
		public SerializedBigInteger[] Prices;
		public float[] Multipliers;
	}
}
