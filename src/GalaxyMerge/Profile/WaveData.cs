/*
 * Persisted wave progress: wave and boss counters as BigInteger strings, plus wave, zone and
 * difficulty indices, all starting at zero.
 */
using GalaxyMerge.Model;

namespace GalaxyMerge.Profile
{
	public class WaveData : ProfileNode<WaveData.WaveDataContainer, WaveData>
	{
		[System.Serializable]
		public class WaveDataContainer
		{
			public int NormalWaveMultiplier;
			public int DifficultWaveMultiplier;
			public SerializedBigInteger CurrentWave;
			public int WaveIndex;
			public SerializedBigInteger BossIndex;
			public int ZoneIndex;
		}

		public override WaveDataContainer GetDefaultData()
		{
			return new WaveDataContainer()
			{
				NormalWaveMultiplier = 0,
				DifficultWaveMultiplier = 0,
				CurrentWave = new SerializedBigInteger(0),
				WaveIndex = 0,
				BossIndex = new SerializedBigInteger(0)
			};
		}
	}
}
