/*
 * Exposes in-app purchase rows from a sheet as a singleton config asset, parsed with the shared
 * custom parsers and read from Resources at Configs/ plus the asset's name.
 */
using System.Collections.Generic;
using GalaxyMerge.Configs;
using GalaxyMerge.Utils;
using SwiftGoogleSheetParser;
using UnityEngine;

namespace GalaxyMerge.Managers
{
    [CreateAssetMenu(menuName = "Configs/InappConfigManager", fileName = "InappConfigManager")]
    public class InappConfigManager : SheetDictionarySingleton<InappConfig, InappConfigManager>
    {
        public override void OnItemsDownloaded(List<InappConfig> items)
        {
        }

        protected override ICustomStringParser[] GetCustomParsers() => CustomParsers.Parsers;
        protected override string ResourcesFolder => $"Configs/{name}";
    }
}
