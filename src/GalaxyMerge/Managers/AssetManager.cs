/*
 * Finds every config asset and asset-bundle loader under Resources, queues them with
 * LoadingManager and starts loading. It also keeps the loaders in a lookup by name for GetLoader.
 * LoadConfigsAndAssets rebuilds that lookup from scratch on each call, so GetLoader finds nothing
 * until that call has run.
 */
using System;
using System.Collections.Generic;
using GalaxyMerge.Utils;
using SwiftGoogleSheetParser;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GalaxyMerge.Managers
{
    public static class AssetManager
    {
        private const string LOADERS_DIR = "AssetLoaders";
        private const string CONFIGS_DIR = "Configs";

        /// <summary>
        /// Keyed by the loader asset's name and filled only by LoadConfigsAndAssets.
        /// </summary>
        private static readonly Dictionary<string, AssetBundleLoader> _loaders = new Dictionary<string, AssetBundleLoader>();

        public static AssetBundleLoader GetLoader(string name)
        {
            // An unknown name is logged and yields null, so callers must check the result.
            if (!_loaders.TryGetValue(name, out var loader))
            {
                Debug.LogError($"Asset loader with name {name} not found! Put it inside Resources/{LOADERS_DIR} folder!");
                return null;
            }

            return loader;
        }

        public static void LoadConfigsAndAssets(Action onLoadCompleted, bool loadConfigs)
        {
            _loaders.Clear();

            var configs = Resources.LoadAll<DownloadableObject>(CONFIGS_DIR);
            var loaders = Resources.LoadAll<AssetBundleLoader>(LOADERS_DIR);

            // Register configs first
            foreach (var config in configs)
            {
                // GlobalConfigManager.Instance is skipped even when loadConfigs is true, and when
                // loadConfigs is false no config is registered at all.
                if (loadConfigs && config != GlobalConfigManager.Instance) LoadingManager.Register(config);
            }

            // Register asset loaders
            foreach (var loader in loaders)
            {
                LoadingManager.Register(loader);

                // A loader with a duplicate name has already been registered for loading above,
                // but only the first loader of that name stays in the lookup.
                if (_loaders.ContainsKey(loader.name))
                {
                    Debug.LogError($"Can't have asset loaders with the same name - {loader.name}");
                    continue;
                }

                _loaders.Add(loader.name, loader);
            }

            LoadingManager.StartLoading(onLoadCompleted);
        }
    }
}
