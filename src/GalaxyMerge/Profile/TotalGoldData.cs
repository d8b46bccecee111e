/*
 * Persisted running gold total, started from the global StartGold config value.
 */
using System;
using GalaxyMerge.Configs;
using GalaxyMerge.Managers;
using GalaxyMerge.Model;

namespace GalaxyMerge.Profile
{
	public class TotalGoldData : ProfileNode<TotalGoldData.TotalGoldDataContainer, TotalGoldData>
	{
		[Serializable]
		public class TotalGoldDataContainer
		{
			public SerializedBigInteger TotalGold;
		}

		public override TotalGoldDataContainer GetDefaultData()
		{
			return new TotalGoldDataContainer
			{
				TotalGold = new SerializedBigInteger(GlobalConfigManager.Main.StartGold.GetValue())
			};
		}
	}
}
