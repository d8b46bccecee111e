/*
 * Exposes booster rows parsed from a sheet as a singleton config asset, read from Resources at
 * Configs/ plus the asset's name with the shared custom parsers, and adds a lookup by booster
 * type.
 */
using System.Collections.Generic;
using GalaxyMerge.Configs;
using GalaxyMerge.Utils;
using SwiftGoogleSheetParser;
using UnityEngine;

namespace GalaxyMerge.Managers
{
    [CreateAssetMenu(menuName = "Configs/BoosterConfigManager", fileName = "BoosterConfigManager")]
    public class BoosterConfigManager : SheetDictionarySingleton<BoosterConfig, BoosterConfigManager>
    {
        protected override ICustomStringParser[] GetCustomParsers() => CustomParsers.Parsers;
        protected override string ResourcesFolder => $"Configs/{name}";

        public override void OnItemsDownloaded(List<BoosterConfig> items)
        {
        }

        public BoosterConfig GetByType(BoosterType type)
        {
            // Linear scan in list order: the first row of the given type wins, and null means no
            // row has that type.
            foreach (var config in Items)
            {
                if (config.Type == type) return config;
            }

            return null;
        }
    }
}
