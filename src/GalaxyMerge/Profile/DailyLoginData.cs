/*
 * Persisted daily-login progress: day index, streak and last login time as a string.
 */
using System;
using GalaxyMerge.Configs;

namespace GalaxyMerge.Profile
{
	public class DailyLoginData : ProfileNode<DailyLoginData.DailyLoginContainer, DailyLoginData>
	{
		[Serializable]
		public class DailyLoginContainer
		{
			public int CurrentDay;
			public int CurrentStreak;
			public string LastLoginDate;
		}

		public override DailyLoginContainer GetDefaultData()
		{
			return new DailyLoginContainer
			{
				CurrentDay = 0,
				CurrentStreak = 0,
				LastLoginDate = DateTime.Now.AddHours(-DateTime.Now.Hour).ToString()
			};
		}
	}
}
