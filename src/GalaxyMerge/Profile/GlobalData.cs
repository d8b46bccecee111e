/*
 * Persisted global flags for app rating and a developer balance switch, both false by default.
 */
using UnityEngine;

namespace GalaxyMerge.Profile
{
	public class GlobalData : ProfileNode<GlobalData.GlobalDataContainer, GlobalData>
	{
		[System.Serializable]
		public class GlobalDataContainer
		{
			public bool RatedApp;
			public bool UseDevBalance;
		}

		public override GlobalDataContainer GetDefaultData()
		{
			return new GlobalDataContainer()
			{
				RatedApp = false
			};
		}
	}
}
