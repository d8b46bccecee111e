/*
 * Describes one in-app purchase offer as a serializable Config record.
 */
using Swift.Purchaser;
using UnityEngine;

namespace GalaxyMerge.Configs
{
	[System.Serializable]
	public class InappConfig : Config
	{
		public string Name;
		public string Price;
		public float Value;
		public float Profit;
		public int Popular;
		public Sprite Icon;
		public InappType InappType;
		
		/// <summary>
		/// Unity's serializer skips interface-typed fields, so this must be set at runtime.
		/// </summary>
		public IProduct Product;
	}
}
