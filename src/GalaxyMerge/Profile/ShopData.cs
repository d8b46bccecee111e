/*
 * Persisted shop state: gold and gem balances, highest aircraft level and timestamps for timed
 * rewards.
 */
using System;
using System.Numerics;
using GalaxyMerge.Configs;
using GalaxyMerge.Managers;
using GalaxyMerge.Model;

namespace GalaxyMerge.Profile
{
	public class ShopData : ProfileNode<ShopData.ShopDataContainer, ShopData>
	{
		public override ShopDataContainer GetDefaultData()
		{
			// Starting gold is a fixed 100, while starting gems come from global config.
			return new ShopDataContainer
			{
				Gold = new SerializedBigInteger(100),
				Gems = new SerializedBigInteger(GlobalConfigManager.Main.StartGems.GetValue()),
				HighestAircraftLevel = 1,
				LastAircraftForAdWatchTime = (DateTime.Now - TimeSpan.FromDays(1)).ToString(), 
				LastFreeUpgradeTime = (DateTime.Now - TimeSpan.FromDays(1)).ToString()
			};
		}

		[Serializable]
		public class ShopDataContainer
		{
			public bool ResetProgress;
			public SerializedBigInteger Gold;
			public SerializedBigInteger Gems;
			public int HighestAircraftLevel;
			public string LastSessionTime;
			public string LastAircraftForAdWatchTime;
			public string LastFreeUpgradeTime;
		}
	}
}
