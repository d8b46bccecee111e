/*
 * Holds aircraft configs parsed from a sheet, ordered by level and capped at the global max level.
 * GetByLevel and GetTopLevelAircraft look up entries in Items.
 */
using System;
using System.Collections.Generic;
using GalaxyMerge.Configs;
using GalaxyMerge.Utils;
using SwiftGoogleSheetParser;
using UnityEngine;

namespace GalaxyMerge.Managers
{
    [CreateAssetMenu(menuName = "Configs/AircraftConfigManager", fileName = "AircraftConfigManager")]
    public class AircraftConfigManager : SheetDictionarySingleton<AircraftConfig, AircraftConfigManager>
    {
        public event Action OnConfigsUpdated;
        public override void OnItemsDownloaded(List<AircraftConfig> items)
        {
            // Sorts and trims the list it receives in place. Listeners hear of it only in play
            // mode, not when the asset is refreshed in the editor.
            items.Sort((a1, a2) => a1.Level.CompareTo(a2.Level));
            items.RemoveAll(a => a.Level > GlobalConfigManager.Main.MaxLevel);
            if (Application.isPlaying) OnConfigsUpdated?.Invoke();
        }

        protected override ICustomStringParser[] GetCustomParsers()
        {
            return CustomParsers.Parsers;
        }

        public AircraftConfig GetByLevel(int level)
        {
            // A level at or above the item count is replaced by the count. With 10 items, level 15
            // looks for Level == 10 and returns null if none matches.
            if (level >= Items.Count) level = Items.Count;
            foreach (var config in Items)
            {
                if (config.Level == level) return config;
            }

            return null;
        }

        public AircraftConfig GetTopLevelAircraft()
        {
            // Re-sorts the shared Items list in place before taking its last entry.
            Items.Sort((a1, a2) => a1.Level.CompareTo(a2.Level));
            return Items[Items.Count - 1];
        }

        protected override string ResourcesFolder => "Configs/" + this.name;
    }
}
