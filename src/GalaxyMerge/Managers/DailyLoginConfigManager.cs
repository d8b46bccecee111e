/*
 * Holds the daily-login reward rows as a sheet-backed singleton asset loaded from Configs/ plus
 * the asset name, using the shared custom parsers, and finds a row by its day number.
 */
using System.Collections.Generic;
using GalaxyMerge.Configs;
using GalaxyMerge.Utils;
using SwiftGoogleSheetParser;
using UnityEngine;

namespace GalaxyMerge.Managers
{
    [CreateAssetMenu(menuName = "Configs/DailyLoginConfigManager", fileName = "DailyLoginConfigManager")]
    public class DailyLoginConfigManager : SheetDictionarySingleton<DailyLoginConfig, DailyLoginConfigManager>
    {
        protected override ICustomStringParser[] GetCustomParsers() => CustomParsers.Parsers;
        protected override string ResourcesFolder => $"Configs/{name}";

        public DailyLoginConfig GetByDay(int day)
        {
            // Returns the first row whose Day equals the argument; a day with no row yields null.
            foreach (var config in Items)
            {
                if (config.Day == day) return config;
            }

            return null;
        }

        public override void OnItemsDownloaded(List<DailyLoginConfig> items)
        {
        }
    }
}
