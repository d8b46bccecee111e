/*
 * Provides fire pattern rows from a sheet through a singleton config asset that uses the shared
 * custom parsers and the Resources path Configs/ plus the asset's own name.
 */
using System.Collections.Generic;
using GalaxyMerge.Configs;
using GalaxyMerge.Utils;
using SwiftGoogleSheetParser;
using UnityEngine;

namespace GalaxyMerge.Managers
{
    [CreateAssetMenu(menuName = "Configs/FirePatternConfigManager", fileName = "FirePatternConfigManager")]
    public class FirePatternConfigManager : SheetDictionarySingleton<FirePatternConfig, FirePatternConfigManager>
    {
        public override void OnItemsDownloaded(List<FirePatternConfig> items)
        {
        }

        protected override ICustomStringParser[] GetCustomParsers() => CustomParsers.Parsers;
        protected override string ResourcesFolder => $"Configs/{name}";
    }
}
