/*
 * Serves projectile rows from a sheet through a singleton config asset that is read from Configs/
 * plus the asset's name and parsed with the shared custom parsers.
 */
using System.Collections.Generic;
using GalaxyMerge.Configs;
using GalaxyMerge.Utils;
using SwiftGoogleSheetParser;
using UnityEngine;

namespace GalaxyMerge.Managers
{
    [CreateAssetMenu(menuName = "Configs/ProjectileConfigManager", fileName = "ProjectileConfigManager")]
    public class ProjectileConfigManager : SheetDictionarySingleton<ProjectileConfig, ProjectileConfigManager>
    {
        public override void OnItemsDownloaded(List<ProjectileConfig> items)
        {
        }

        protected override ICustomStringParser[] GetCustomParsers() => CustomParsers.Parsers;
        protected override string ResourcesFolder => $"Configs/{name}";
    }
}
