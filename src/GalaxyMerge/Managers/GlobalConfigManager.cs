/*
 * Holds the single global settings row from a sheet as a config asset, loaded from Configs/ plus
 * the asset's name with the shared parsers.
 */
using GalaxyMerge.Configs;
using GalaxyMerge.Utils;
using SwiftGoogleSheetParser;
using UnityEngine;

namespace GalaxyMerge.Managers
{
    [CreateAssetMenu(menuName = "Configs/GlobalConfigManager", fileName = "GlobalConfigManager")]
    public class GlobalConfigManager : SheetSingleton<GlobalConfig, GlobalConfigManager>
    {
        public bool UseLocalData;
        
        protected override ICustomStringParser[] GetCustomParsers() => CustomParsers.Parsers;
        protected override string ResourcesFolder => $"Configs/{name}";
    }
}
