/*
 * Loads a set of assets from a remote URL, a StreamingAssets file or a Resources folder, and then
 * serves them by name. Load starts the source chosen by _type and reports through the callback.
 * LoadAsset reads from the loaded bundle, or from the Resources objects it collected.
 */
using System;
using GalaxyMerge.Utils;
using SwiftGoogleSheetParser;
using UnityEngine;
using LoadType = GalaxyMerge.Managers.AssetBundleLoader.LoadType;
using Object = UnityEngine.Object;

namespace GalaxyMerge.Managers
{
    [CreateAssetMenu(menuName = "Tools/Asset Bundle Loader")]
    public class AssetBundleLoader : ScriptableObject, ILoadable
    {
        public enum LoadType
        {
            Url,
            File,
            LocalResources
        }

        public bool IsLoaded { get; private set; }

        private Object[] _objects = new Object[0];
        [SerializeField] private LoadType _type;
        [SerializeField] private string _path;
        [SerializeField] private string _localResourcesPath;
        private AssetBundle _bundle;

        private Action _onLoadCallback;

        private AssetBundleCreateRequest _request;

        public void Load(Action onFinish)
        {
            // Once a bundle is held, later calls finish at once without reloading. LocalResources
            // never sets _bundle, so it reloads on each call.
            if (_bundle != null)
            {
                onFinish.Invoke();    
                return;
            }

            _onLoadCallback = onFinish;

            
            switch (_type)
            {
                case LoadType.LocalResources:
                    // This path is synchronous: IsLoaded is set and the callback runs before Load
                    // returns. An empty path leaves _objects empty.
                    IsLoaded = true;
                    if (!string.IsNullOrEmpty(_localResourcesPath))
                    {
                        _objects = Resources.LoadAll(_localResourcesPath);    
                    }
                    onFinish.Invoke();
                    break;
                case LoadType.File:
                    // The path is relative to StreamingAssets. Completion arrives in OnLoaded
                    // through the stored _onLoadCallback.
                    _request = AssetBundle.LoadFromFileAsync(Application.streamingAssetsPath + "/" + _path);
                    _request.completed += OnLoaded;
                    break;
                case LoadType.Url:
                    SwiftRoutine.DownloadAssetBundle(_path, bundle =>
                    {
                        // ensure there is something in the result
                        if (bundle != null)
                        {
                            IsLoaded = true;
                            _bundle = bundle;
                        }
                        // The callback runs even when the download gives no bundle. In that case
                        // IsLoaded keeps its earlier value.
                        _onLoadCallback.Invoke();
                    });
                    break;
            }
        }

        private void OnLoaded(AsyncOperation operation)
        {
            // In edit mode the completion is dropped, so the callback is not invoked.
            if (Application.isEditor && !Application.isPlaying)
                return;

            if (_request.assetBundle != null)
            {
                _bundle = _request.assetBundle;
            }

            // IsLoaded is derived from _bundle, so a failed load after an earlier success still
            // reports true.
            IsLoaded = _bundle != null;
            _onLoadCallback.Invoke();
        }

        public T LoadAsset<T>(string assetName) where T : UnityEngine.Object
        {
            if (_type == LoadType.LocalResources)
            {
                // The first object whose name matches exactly wins. A match of another type gives
                // null through the as cast.
                foreach (var obj in _objects)
                {
                    if (obj.name == assetName)
                    {
                        return obj as T;
                    }
                }
                
                return default;
            }
            return _bundle == null ? default : _bundle.LoadAsset<T>(assetName);
        }

        
    }
}
