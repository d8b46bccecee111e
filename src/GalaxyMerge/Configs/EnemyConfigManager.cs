/*
 * Declares the EnemyConfig manager singleton asset, with the shared custom parsers and a
 * name-based resources folder; its menu label differs from its default file name.
 */
using System.Collections.Generic;
using GalaxyMerge.Utils;
using SwiftGoogleSheetParser;
using UnityEngine;

namespace GalaxyMerge.Configs
{
	[CreateAssetMenu(menuName = "Configs/EnemyConfigLoader", fileName = "EnemyConfigManager")]
	public class EnemyConfigManager : SheetDictionarySingleton<EnemyConfig, EnemyConfigManager>
	{
		public override void OnItemsDownloaded(List<EnemyConfig> items)
		{
		}

		protected override ICustomStringParser[] GetCustomParsers()
		{
			return CustomParsers.Parsers;
		}

		/// <summary>
		/// With the default file name this resolves to "Configs/EnemyConfigManager".
		/// </summary>
		protected override string ResourcesFolder => "Configs/" + name;
    }

}
