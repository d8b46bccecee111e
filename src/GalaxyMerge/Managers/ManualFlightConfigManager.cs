/*
 * Keeps the single manual flight settings row from a sheet in a config asset, loaded from Configs/
 * plus its name using the shared parsers.
 */
using GalaxyMerge.Configs;
using GalaxyMerge.Utils;
using SwiftGoogleSheetParser;
using UnityEngine;

namespace GalaxyMerge.Managers
{
    [CreateAssetMenu(menuName = "Configs/ManualFlightConfigManager", fileName = "ManualFlightConfigManager")]
    public class ManualFlightConfigManager : SheetSingleton<ManualFlightConfig, ManualFlightConfigManager>
    {
        protected override ICustomStringParser[] GetCustomParsers() => CustomParsers.Parsers;
        protected override string ResourcesFolder => $"Configs/{name}";
    }
}
