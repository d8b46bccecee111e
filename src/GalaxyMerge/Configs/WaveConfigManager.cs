/*
 * Declares an asset-menu entry for the WaveConfig manager singleton, giving it the shared custom
 * parsers and a resources folder built from the asset's name.
 */
using System.Collections.Generic;
using GalaxyMerge.Utils;
using SwiftGoogleSheetParser;
using UnityEngine;

namespace GalaxyMerge.Configs
{
    [CreateAssetMenu(menuName = "Configs/WaveConfigManager", fileName = "WaveConfigManager")]
    public class WaveConfigManager : SheetDictionarySingleton<WaveConfig, WaveConfigManager>
	{
        /// <summary>
        /// Downloaded waves get no extra handling here.
        /// </summary>
        public override void OnItemsDownloaded(List<WaveConfig> items)
        {
        }

        protected override ICustomStringParser[] GetCustomParsers()
        {
            return CustomParsers.Parsers;
        }

        /// <summary>
        /// With the default file name this resolves to "Configs/WaveConfigManager".
        /// </summary>
        protected override string ResourcesFolder => "Configs/" + name;
    }
}
