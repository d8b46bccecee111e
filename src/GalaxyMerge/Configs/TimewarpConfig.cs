/*
 * Serializable entry pairing a name, integer price, hours value and icon.
 */
using UnityEngine;

namespace GalaxyMerge.Configs
{
	[System.Serializable]
	public class TimewarpConfig : Config
	{
		public string Name;
		public int Price;
		public float Hours;
		public Sprite Icon;
	}
}
