/*
 * Makes the enemy projectile rows from a sheet available as a singleton config asset, parsed with
 * the shared custom parsers and loaded from Resources under Configs/ followed by the asset's name.
 */
using System.Collections.Generic;
using GalaxyMerge.Configs;
using GalaxyMerge.Utils;
using SwiftGoogleSheetParser;
using UnityEngine;

namespace GalaxyMerge.Managers
{
    [CreateAssetMenu(menuName = "Configs/EnemyProjectileConfigManager", fileName = "EnemyProjectileConfigManager")]
    public class EnemyProjectileConfigManager : SheetDictionarySingleton<EnemyProjectileConfig, EnemyProjectileConfigManager>
    {
        public override void OnItemsDownloaded(List<EnemyProjectileConfig> items)
        {
        }

        protected override ICustomStringParser[] GetCustomParsers() => CustomParsers.Parsers;
        protected override string ResourcesFolder => $"Configs/{name}";
    }
}
