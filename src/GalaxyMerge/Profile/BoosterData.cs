/*
 * Persists activated boosters by config id and activation time, plus a last-spawn timestamp. Times
 * are stored as DateTime strings.
 */
using System;
using System.Collections.Generic;
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;

namespace GalaxyMerge.Profile
{
	public class BoosterData : ProfileNode<BoosterData.BoosterDataContainer, BoosterData>
	{
		public override BoosterData.BoosterDataContainer GetDefaultData()
		{
			return new BoosterDataContainer
			{
				ActiveBoosters = new List<BoosterState>(),
				LastSpawnTime = DateTime.Now.ToString()
			};
		}

		public static void ActivateBooster(Booster booster)
		{
			// No check for an existing entry with the same id is made. GetBoosterState returns the
			// first one found.
			var state = new BoosterState()
			{
				Id = booster.Config.Id,
				ActivationTime = booster.ActivationTime.ToString()
			};
			Data.ActiveBoosters.Add(state);
			// Writes through ProfileNode.Save, which is skipped until tutorial step passes 7.
			Save();
		}

		public static BoosterState GetBoosterState(BoosterConfig boosterConfig)
		{
			foreach (BoosterState state in Data.ActiveBoosters)
			{
				if (state.Id == boosterConfig.Id) return state;
			}

			return null;
		}

		[Serializable]
		public class BoosterDataContainer
		{
			public string LastSpawnTime;
			public List<BoosterState> ActiveBoosters;
		}

		[Serializable]
		public class BoosterState
		{
			public string Id;
			public string ActivationTime;
		}
	}
}
