/*
 * Sheet-backed singleton list of TimewarpConfig entries, parsed with the shared custom parsers and
 * loaded from "Configs/" plus the asset's name; downloaded items get no extra handling.
 */
using GalaxyMerge.Configs;
using GalaxyMerge.Utils;
using SwiftGoogleSheetParser;
using UnityEngine;
using System.Collections.Generic;

namespace GalaxyMerge.Managers
{
    [CreateAssetMenu(menuName = "Configs/TimewarpConfigManager", fileName = "TimewarpConfigManager")]
    public class TimewarpConfigManager : SheetDictionarySingleton<TimewarpConfig, TimewarpConfigManager>
    {
        public override void OnItemsDownloaded(List<TimewarpConfig> items) { }
        protected override ICustomStringParser[] GetCustomParsers() => CustomParsers.Parsers;

        protected override string ResourcesFolder => "Configs/" + name;
    }
}
