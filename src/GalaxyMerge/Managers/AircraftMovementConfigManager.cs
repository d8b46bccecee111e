/*
 * Binds the aircraft movement config asset to the sheet parser base, giving it the shared custom
 * parsers and a Resources path of Configs/ plus the asset name.
 */
using GalaxyMerge.Configs;
using GalaxyMerge.Utils;
using SwiftGoogleSheetParser;
using UnityEngine;

namespace GalaxyMerge.Managers
{
    [CreateAssetMenu(menuName = "Configs/AircraftMovementConfigManager", fileName = "AircraftMovementConfigManager")]
    public class AircraftMovementConfigManager : SheetSingleton<AircraftMovementConfig, AircraftMovementConfigManager>
    {
        protected override ICustomStringParser[] GetCustomParsers()
        {
            return CustomParsers.Parsers;
        }

        protected override string ResourcesFolder => "Configs/" + this.name;
    }
}
