/*
 * Stores owned aircraft and the per-level purchase price progress in the profile. It also computes
 * the current gold price from config, upgrades and active boosters. Price entries are created
 * lazily the first time a level is priced.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Utils;
using ZalraTia;
using UnityEngine;
using Extensions = GalaxyMerge.Utils.Extensions;

namespace GalaxyMerge.Profile
{
	public class AircraftData : ProfileNode<AircraftDataContainer, AircraftData>
	{
		public override AircraftDataContainer GetDefaultData()
		{
			return new AircraftDataContainer
			{
				AircraftStates = new List<AircraftState>(),
				AircraftPrices = new List<AircraftPriceData>(),
			};
		}

		public static void UpgradeAircraftPrice(AircraftConfig config)
		{
			// The first call for a level creates its entry at upgrade level 0 without
			// incrementing. Each later call raises it by one.
			AircraftPriceData data = AircraftData.Data.AircraftPrices.Find(u => u.AircraftLevel == config.Level);
			if (data == null)
			{
				data = new AircraftPriceData
				{
					AircraftLevel = config.Level,
					CurrentUpgradeLevel = 0,
				};
				AircraftData.Data.AircraftPrices.Add(data);
				return;
			}
			data.CurrentUpgradeLevel++;
		}

		public static BigInteger GetCurrentGoldPrice(AircraftConfig config)
		{
			// Zero until that upgrade has been bought.
			float discountBoost = UpgradeData.GetCurrentMultiplier(UpgradeConfigManager.Instance.GetByType(UpgradeType.AircraftGoldDiscount));
			AircraftPriceData data = GetAircraftPriceData(config.Level);
			// Roughly: GoldPrice 1000, PriceMultiplier 1.5, two purchases gives 1000 * 2.25 =
			// 2250.
			BigInteger cost = config.GoldPrice.GetValue().MultiplyByFloat(Mathf.Pow(config.PriceMultiplier, data.CurrentUpgradeLevel));
			var result = cost;
			if (data.CurrentUpgradeLevel != 0)
			{
				// Cost subtracted from itself below could reach zero, so a zero base returns 1 at
				// once.
				if (result == 0) return 1;
				result -= cost.MultiplyByFloat(discountBoost);
				var boosters = BoosterController.Instance.GetActiveBoosters(BoosterType.AircraftGoldDiscount);
				foreach (var booster in boosters)
				{
					result -= cost.MultiplyByFloat(booster.Value);
				}

				// With 2250, a 0.1 upgrade discount and a 0.2 booster: 2250 - 225 - 450 = 1575.
				// Stacked discounts are floored at 1.
				return BigInteger.Max(result, 1);
			}
			result -= cost.MultiplyByFloat(discountBoost);
			foreach (var booster in BoosterController.Instance.GetActiveBoosters(BoosterType.AircraftGoldDiscount))
			{
				result -= cost.MultiplyByFloat(booster.Value);
			}
			return BigInteger.Max(result, 1);
		}

		public static AircraftPriceData GetAircraftPriceData(int level)
		{
			foreach (AircraftPriceData data in AircraftData.Data.AircraftPrices)
			{
				if (data.AircraftLevel == level) return data;
			}
			// Creates the missing entry at upgrade level 0, so the recursive call finds it on the
			// next pass.
			UpgradeAircraftPrice(AircraftConfigManager.Instance.GetByLevel(level));
			return GetAircraftPriceData(level);
		}

		public static AircraftState SaveNewAircraft(AircraftConfig config, SlotInfo slot, bool fighting = false)
		{
			var state = new AircraftState
			{
				Level = config.Level,
				Slot = slot,
				IsFighting = fighting,
			};
			// Adds to the in-memory list only; Order stays 0 and nothing is written to the profile
			// here.
			AircraftData.Data.AircraftStates.Add(state);
			return state;
		}
	}

	[Serializable]
	public class AircraftDataContainer
	{
		public List<AircraftState> AircraftStates;
		public List<AircraftPriceData> AircraftPrices;
		public int Level = 1;
	}

	[Serializable]
	public class AircraftState
	{
		public int Level;
		public SlotInfo Slot;
		public bool IsFighting;
		public int Order;
	}

	[Serializable]
	public class AircraftPriceData
	{
		public int AircraftLevel;
		public int CurrentUpgradeLevel;
	}
}
