/*
 * Sheet-backed singleton list of UpgradeConfig entries, parsed with the shared custom parsers and
 * loaded from "Configs/" plus the asset's name; GetByType adds lookup by upgrade type.
 */
using System.Collections.Generic;
using GalaxyMerge.Configs;
using GalaxyMerge.Utils;
using SwiftGoogleSheetParser;
using UnityEngine;

namespace GalaxyMerge.Managers
{
    [CreateAssetMenu(menuName = "Configs/UpgradeConfigManager", fileName = "UpgradeConfigManager")]
    public class UpgradeConfigManager : SheetDictionarySingleton<UpgradeConfig, UpgradeConfigManager>
    {
        public override void OnItemsDownloaded(List<UpgradeConfig> items){}
        protected override ICustomStringParser[] GetCustomParsers() => CustomParsers.Parsers;

        /// <summary>
        /// Linear scan that returns the first config of the given type in list order, or null if
        /// none matches; later duplicates are never returned.
        /// </summary>
        public UpgradeConfig GetByType(UpgradeType type)
        {
            foreach (UpgradeConfig config in Items)
            {
                if (config.UpgradeType == type)
                {
                    return config;
                }
            }

            return null;
        }

        protected override string ResourcesFolder => "Configs/" + name;
    }
}
