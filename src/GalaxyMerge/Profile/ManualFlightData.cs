/*
 * Empty profile node for manual flight; it only reserves a slot in the saved profile.
 */
using System;
using System.Numerics;
using GalaxyMerge.Controllers;
using GalaxyMerge.Model;
using UnityEngine;

namespace GalaxyMerge.Profile
{
	public class ManualFlightData : ProfileNode<ManualFlightData.ManualFlightDataContainer, ManualFlightData>
	{
		[Serializable]
		public class ManualFlightDataContainer
		{
		}

		public override ManualFlightDataContainer GetDefaultData()
		{
			return new ManualFlightDataContainer();
		}
	}
}
