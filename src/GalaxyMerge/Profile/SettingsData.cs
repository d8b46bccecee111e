/*
 * Persisted sound and music toggles, both on by default.
 */
using UnityEngine;

namespace GalaxyMerge.Profile
{
	public class SettingsData : ProfileNode<SettingsData.BasicDataContainer, SettingsData>
	{
		[System.Serializable]
		public class BasicDataContainer
		{
			public bool EnableSound;
			public bool EnableMusic;
		}

		public override BasicDataContainer GetDefaultData()
		{
			return new BasicDataContainer()
			{
				EnableMusic = true,
				EnableSound = true
			};
		}
	}
}
