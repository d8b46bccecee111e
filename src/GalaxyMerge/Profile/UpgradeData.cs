/*
 * Persists a level per upgrade id, with -1 meaning not yet bought. It derives prices and effect
 * multipliers from config tables, falling back to a formula or curve past the end of each table.
 */
using System.Collections.Generic;
using GalaxyMerge.Configs;
using GalaxyMerge.Managers;
using GalaxyMerge.Model;

namespace GalaxyMerge.Profile
{
	public class UpgradeData : ProfileNode<UpgradeData.UpgradeDataContainer, UpgradeData>
	{
		public static void Upgrade(UpgradeConfig config)
		{
			UpgradeSnapshot snapshot = GetUpgradeData(config);
			// Capped at MaxLevel; a call at the cap still saves.
			if (snapshot.Level < config.MaxLevel) snapshot.Level++;
			Save();
		}

		public static UpgradeSnapshot GetUpgradeData(UpgradeConfig config)
		{
			// Adds a -1 entry for ids missing from saved data, so upgrades added to config later
			// are picked up.
			UpgradeSnapshot snapshot = Data.Upgrades.Find(c => c.Id == config.Id);
			if (snapshot == null)
			{
				snapshot = new UpgradeSnapshot
				{
					Id = config.Id,
					Level = -1
				};
				Data.Upgrades.Add(snapshot);
			}
			return snapshot;
		}

		public static System.Numerics.BigInteger GetCurrentPrice(UpgradeConfig config)
		{
			UpgradeSnapshot snapshot = GetUpgradeData(config);
			// The price of the next purchase is Prices[Level + 1].
			if (snapshot.Level + 1 < config.Prices.Length)
				return config.Prices[snapshot.Level + 1].GetValue();
			else if( snapshot.Level >= 0)
				return config.BasePrice.GetValue() * (System.Numerics.BigInteger.Pow(config.GoldPriceMultiplier.GetValue(),snapshot.Level+2) / config.GoldPriceMultiplier.GetValue());
			// Reached only with Level -1 and an empty Prices table.
			return config.BasePrice.GetValue();
		}

		public static float GetCurrentMultiplier(UpgradeConfig config)
		{
			UpgradeSnapshot snapshot = GetUpgradeData(config);
			if (snapshot.Level < 0) return 0;
			if (snapshot.Level < config.Multipliers.Length)
				return config.Multipliers[snapshot.Level];
			else
				return config.MultiplierRange.Evaluate( snapshot.Level / (float)config.MaxLevel );
		}

		public static float GetNextLevelMultiplier(UpgradeConfig config)
		{
			UpgradeSnapshot snapshot = GetUpgradeData(config);
			if (snapshot.Level + 1 < config.Multipliers.Length)
				return config.Multipliers[snapshot.Level + 1];
			else
				return config.MultiplierRange.Evaluate(( snapshot.Level+1 )/ (float)config.MaxLevel);
		}

		public override UpgradeDataContainer GetDefaultData()
		{
			var snapshots = new List<UpgradeSnapshot>();
			// Seeds one -1 entry per configured upgrade.
			foreach (var item in UpgradeConfigManager.Instance.Items)
			{
				snapshots.Add(new UpgradeSnapshot
				{
					Id = item.Id,
					Level = -1
				});
			}
			return new UpgradeDataContainer
			{
				Upgrades = snapshots
			};
		}

		[System.Serializable]
		public class UpgradeDataContainer
		{
			public List<UpgradeSnapshot> Upgrades;
		}

		[System.Serializable]
		public class UpgradeSnapshot
		{
			public string Id;
			public int Level;
		}
	}
}
