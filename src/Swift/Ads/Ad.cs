/*
 * Static entry point for ads. Init stores the provider, config and disabled-check, and has the
 * provider load every configured unit. Show, IsAdReady, Prepare and Hide then map an AdType to its
 * configured unit and pass the call to the provider. Show puts the caller's callback on the
 * provider, which calls it when the ad closes; with no unit or no loaded ad it reports false at
 * once. Before Init every call returns early, and Show reports false.
 */
namespace Swift.Ads
{
    using System;

    using UnityEngine;

    public static class Ad
    {
        private static AdProvider _provider;
        private static AdsConfig _config;
        private static Func<bool> _adsDisabledHandler;
        private static bool _inited;
        private static bool _disableRew;

        /// <summary>
        /// The provider's Init runs before _inited is set, so if it throws, every later call still
        /// returns early.
        /// </summary>
        public static void Init(AdProvider provider, AdsConfig config, Func<bool> adsDisabledHandler)
        {
            _config = config;
            _provider = provider;
            _adsDisabledHandler = adsDisabledHandler;
            _provider.Init(config);
            _inited = true;
        }

        /// <summary>
        /// Returns null before Init without logging anything; after Init, a missing unit is logged
        /// as an error.
        /// </summary>
        private static AdUnit GetUnit(AdType type)
        {
            if (!_inited) return null;
            
            if (_provider == null)
            {
                Debug.LogError("Specify ad provider by calling Ad.Init() first!");
                return null;
            }

            if (_config == null)
            {
                Debug.LogError("Specify ad config by calling Ad.Init() first!");
                return null;
            }
            
            var unit = _config.GetUnit(type);

            if (unit == null)
            {
                Debug.LogError($"No ad unit of type {type} is present in AdsConfig file!");
                return null;
            }

            return unit;
        }

        public static void DisableRew() { _disableRew = true; }
        public static void Show(AdType type, AdPlaces adPlace, Action<bool> callback = null)
        {
            if (!_inited)
            {
                callback?.Invoke(false);
                return;
            }
            
            // In the editor, or when the handler turns off non-rewarded ads, Show reports success
            // without showing anything; DisableRew does the same for every type.
            if (Application.isEditor || ( _adsDisabledHandler() && type != AdType.Rewarded) || _disableRew)
            {
                callback?.Invoke(true);
                return;
            }

            var unit = GetUnit(type);

            if (unit == null)
            {
                callback?.Invoke(false);
                return;
            }
                
            try
            {
                // When the ad is not loaded yet, a load is started, nothing is shown this time and
                // the callback hears false at once.
                if (_provider.ReadyToShow(unit))
                {
                    if (callback != null)
                        _provider.Callback = callback;
                    _provider.Show(unit, adPlace);
                }
                else
                {
                    _provider.Prepare(unit);
                    callback?.Invoke(false);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        public static bool IsAdReady(AdType type)
        {
            if (!_inited) return false;
            
            // Matches Show, which treats rewarded ads as finished once DisableRew has been called.
            if(type == AdType.Rewarded && _disableRew) return true;
            
            var unit = GetUnit(type);

            return unit != null && _provider.ReadyToShow(unit);
        }

        public static void Prepare(AdType type)
        {
            var unit = GetUnit(type);

            if (unit == null) return;
            
            _provider.Prepare(unit);
        }

        public static void Hide(AdType type)
        {
            var unit = GetUnit(type);

            if (unit == null) return;
            
            _provider.Hide(unit);
        }
    }
}
