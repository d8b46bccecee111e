using GalaxyMerge.Model;
using System.Numerics;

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
			var result = new WaveDataContainer()
			{
				NormalWaveMultiplier = 0,
				DifficultWaveMultiplier = 0,
				CurrentWave = new SerializedBigInteger((BigInteger)0),
				WaveIndex = 0,
				BossIndex = new SerializedBigInteger((BigInteger)0)
			};

			return result;
		}
	}
}
