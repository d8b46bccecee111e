/*
 * Serializable wave entry listing enemies, their count, HP and on-screen cap; its Id serves as the
 * IUniqueItem key, and WaveInfo declares no members.
 */
using GalaxyMerge.Model;
using SwiftGoogleSheetParser;

namespace GalaxyMerge.Configs
{
	[System.Serializable]
	public class WaveConfig : IUniqueItem
	{

		public string Id;
		public string[] Enemies;
		public int EnemiesAmount;
		public SerializedBigInteger Hp;
		public int MaxEnemiesOnScreen;

        /// <summary>
        /// Returns Id unchanged.
        /// </summary>
        public string UniqueId { get { return Id; } }
    }

	public class WaveInfo
	{

	}
}
