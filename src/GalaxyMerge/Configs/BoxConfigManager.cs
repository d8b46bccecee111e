/*
 * Declares an asset-menu entry for the BoxConfig manager singleton, giving it the shared custom
 * parsers and a resources folder built from the asset's name.
 */
using System.Collections.Generic;
using GalaxyMerge.Utils;
using SwiftGoogleSheetParser;
using UnityEngine;

namespace GalaxyMerge.Configs
{
    [CreateAssetMenu(menuName = "Configs/BoxConfigManager", fileName = "BoxConfigManager")]
    public class BoxConfigManager : SheetDictionarySingleton<BoxConfig, BoxConfigManager>
	{
        /// <summary>
        /// Downloaded items get no extra handling here.
        /// </summary>
        public override void OnItemsDownloaded(List<BoxConfig> items)
        {
        }

        protected override ICustomStringParser[] GetCustomParsers()
        {
            return CustomParsers.Parsers;
        }

        protected override string ResourcesFolder => "Configs/" + name;
    }
}
