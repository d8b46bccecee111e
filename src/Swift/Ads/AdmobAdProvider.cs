/*
 * Drives Google Mobile Ads for banner, interstitial and rewarded ads. Init starts the SDK, hooks
 * the shared rewarded instance and loads each configured unit. Show records the unit and the
 * placement; the close handler later reads both to choose the analytics event and to reload the
 * same type. A failed load is retried after three seconds, and a
 * banner shows itself as soon as it loads. The reward event sets finishedRewarded, and the close
 * handler reads it and then clears it.
 */
namespace Swift.Ads
{
    using System;
    using System.Collections;

    using GoogleMobileAds.Api;

    using GalaxyMerge.Utils;

    using UnityEngine;

    public class AdmobAdProvider : AdProvider
    {
        /// <summary>
        /// Bannerview handle
        /// </summary>
        private BannerView _bannerView;

        /// <summary>
        /// Interstitial ad handle
        /// </summary>
        private InterstitialAd _interstitial;

        /// <summary>
        /// Last requested ad unit
        /// </summary>
        private AdUnit _lastAdUnit;

        /// <summary>
        /// Last requested ad place
        /// </summary>
        private AdPlaces _lastAdPlace;

        /// <summary>
        /// Rewarded ad handle
        /// </summary>
        private RewardBasedVideoAd _rewarded;

        /// <summary>
        /// Ads config
        /// </summary>
        private AdsConfig _config;

        /// <summary>
        /// Save when finish rewarded
        /// </summary>
        private bool finishedRewarded;

        /// <summary>
        /// Show specified ad unit
        /// </summary>
        public override void Show(AdUnit unit, AdPlaces adPlace)
        {
            // Kept for the analytics event sent and the reload done when this ad closes.
            _lastAdUnit = unit;
            _lastAdPlace = adPlace;
            
            Debug.Log("Admob Showing " + unit.Type);
            
            // A null handle, as when the config has no unit of that type, makes this a no-op.
            switch (unit.Type)
            {
                case AdType.Banner:
                    _bannerView?.Show();
                    break;
                case AdType.Interstitial:
                    _interstitial?.Show();
                    break;
                case AdType.Rewarded:
                    _rewarded?.Show();
                    break;
            }
        }

        /// <summary>
        /// Preparing the specified ad
        /// </summary>
        public override void Prepare(AdUnit unit)
        {
            Debug.Log("Admob Loading " + unit.Type);
            // Only the unit's Type is used here; each prepare method looks the Id up again in the
            // config, so the first unit of that type always wins.
            switch (unit.Type)
            {
                case AdType.Banner:
                    PrepareBanner();
                    break;
                case AdType.Interstitial:
                    PrepareInterstitial();
                    break;
                case AdType.Rewarded:
                    PrepareRewarded();
                    break;
            }
        }

        public override bool ReadyToShow(AdUnit unit)
        {
            // In the editor every unit reports ready.
            if (Application.isEditor) return true;
            
            switch (unit.Type)
            {
                // A banner counts as ready as soon as its view exists, whether or not it has
                // loaded.
                case AdType.Banner: return _bannerView != null;
                case AdType.Interstitial: return _interstitial != null && _interstitial.IsLoaded();
                case AdType.Rewarded: return _rewarded != null && _rewarded.IsLoaded();
            }

            return false;
        }

        public override void Hide(AdUnit unit)
        {
            // Only banners can be hidden; other types are ignored.
            switch (unit.Type)
            {
                case AdType.Banner:
                    _bannerView?.Hide();
                    break;
            }
        }

        public override void Init(AdsConfig config)
        {
            _config = config;
            
            MobileAds.Initialize(config.AppId);

            // The rewarded ad is a single shared instance, so its handlers are attached once here
            // and are not touched on each load.
            _rewarded = RewardBasedVideoAd.Instance;

            _rewarded.OnAdLoaded += HandleOnAdLoaded;
            _rewarded.OnAdFailedToLoad += HandleOnRewFailedToLoad; 
            _rewarded.OnAdOpening += HandleOnAdOpened;
            _rewarded.OnAdClosed += HandleOnAdClosed;
            _rewarded.OnAdRewarded += HandleOnAdRewarded;
            _rewarded.OnAdLeavingApplication += HandleOnAdLeavingApplication;

            // Config order sets load order, and a type listed twice is loaded twice.
            foreach (var adUnit in config.AdUnits)
            {
                Prepare(adUnit);
            }

            Debug.Log("Admob inited");
        }
        
        /// <summary>
        /// Loading banner
        /// </summary>
        private void PrepareBanner()
        {
            // Handlers are detached from the old view before it is destroyed, so its late events can
            // no longer reach this provider.
            if (_bannerView != null)
            {
                _bannerView.OnAdLoaded -= HandleOnAdLoaded;
                _bannerView.OnAdFailedToLoad -= HandleOnBannerFailedToLoad;
                _bannerView.OnAdOpening -= HandleOnAdOpened;
                _bannerView.OnAdClosed -= HandleOnAdClosed;
                _bannerView.OnAdLeavingApplication -= HandleOnAdLeavingApplication;
                _bannerView.Destroy();
                _bannerView = null;
            }
            
            var adUnit = _config.GetUnit(AdType.Banner);

            if (adUnit == null) return;
            
            // Smart-size banner anchored to the bottom of the screen.
            _bannerView = new BannerView(adUnit.Id, AdSize.SmartBanner, 
                AdPosition.Bottom);
            
            _bannerView.OnAdLoaded += HandleOnAdLoaded;
            _bannerView.OnAdFailedToLoad += HandleOnBannerFailedToLoad;
            _bannerView.OnAdOpening += HandleOnAdOpened;
            _bannerView.OnAdClosed += HandleOnAdClosed;
            _bannerView.OnAdLeavingApplication += HandleOnAdLeavingApplication;

            var request = new AdRequest.Builder()
                          .Build();

            _bannerView.LoadAd(request);
        }
        
        /// <summary>
        /// Loading interstitial
        /// </summary>
        private void PrepareInterstitial()
        {
            Debug.Log("Admob int prepared");
            // Same detach-then-replace steps as PrepareBanner; a fresh InterstitialAd is built for
            // every load.
            if (_interstitial != null)
            {
                _interstitial.OnAdLoaded -= HandleOnAdLoaded;
                _interstitial.OnAdFailedToLoad -= HandleOnIntFailedToLoad;
                _interstitial.OnAdOpening -= HandleOnAdOpened;
                _interstitial.OnAdClosed -= HandleOnAdClosed;
                _interstitial.OnAdLeavingApplication -= HandleOnAdLeavingApplication;
                _interstitial.Destroy();
                _interstitial = null;
            }
            
            var adUnit = _config.GetUnit(AdType.Interstitial);

            if (adUnit == null) return;
            
            _interstitial = new InterstitialAd(adUnit.Id);
            
            _interstitial.OnAdLoaded += HandleOnAdLoaded;
            _interstitial.OnAdFailedToLoad += HandleOnIntFailedToLoad;
            _interstitial.OnAdOpening += HandleOnAdOpened;
            _interstitial.OnAdClosed += HandleOnAdClosed;
            _interstitial.OnAdLeavingApplication += HandleOnAdLeavingApplication;

            var request = new AdRequest.Builder()
                          .Build();

            _interstitial.LoadAd(request);
        }

        /// <summary>
        /// Loading rewarded
        /// </summary>
        private void PrepareRewarded()
        {
            Debug.Log("Admob rewarded prepared");
            var adUnit = _config.GetUnit(AdType.Rewarded);

            if (adUnit == null) return;
            
            // Reloads the shared instance with the configured Id; no handlers change.
            _rewarded.LoadAd(new AdRequest.Builder().Build(), adUnit.Id);
        }

        private void HandleOnAdRewarded(object sender, EventArgs e)
        {
            // Stays true until HandleOnAdClosed reads it and clears it.
            finishedRewarded = true;
        }

        private void HandleOnAdLeavingApplication(object sender, EventArgs e)
        {

        }

        private void HandleOnAdClosed(object sender, EventArgs e)
        {
            SwiftRoutine.WaitForMainThread(() =>
            {
                Debug.Log("Admob ad was closed");
                
                // The callback receives finishedRewarded, so an interstitial or banner close
                // reports false, and a rewarded ad reports true only after its reward event. It is
                // taken off first, so it answers this ad alone.
                var callback = Callback;
                Callback = null;
                callback?.Invoke(finishedRewarded);
            
                // Example: a rewarded ad closed early sends no analytics event, while every
                // interstitial close sends one for _lastAdPlace.
                if (_lastAdUnit.Type == AdType.Rewarded && finishedRewarded)
                {
                    SingletonBehaviour<AnalyticsManager>.Instance.SendEventPlayAd(_lastAdPlace);
                    Debug.Log("Admob Rewarded was finished");
                }
                else if (_lastAdUnit.Type != AdType.Rewarded)
                {
                    SingletonBehaviour<AnalyticsManager>.Instance.SendEventPlayAd(_lastAdPlace);
                }

                // Cleared only after the callback and the analytics check have read it, so the
                // next ad starts unrewarded.
                finishedRewarded = false;
                
                // Reloads the type that just closed so it is ready next time.
                Prepare(_lastAdUnit);
            });
        }

        private void HandleOnAdOpened(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Waiting to load again if an ad was failed to load
        /// </summary>
        private IEnumerator WaitBeforeLoadAd(Action action)
        {
            // Fixed three-second pause; each failure schedules one retry, so a load that keeps
            // failing is retried every three seconds without end.
            yield return new WaitForSeconds(3);
            
            action();
        }

        private void HandleOnBannerFailedToLoad(object sender, AdFailedToLoadEventArgs e)
        {
            Debug.LogError("Admob Cannot load banner: " + e.Message);
            // Each retry rebuilds the banner view through PrepareBanner.
            SwiftRoutine.Start(WaitBeforeLoadAd(PrepareBanner));
        }
        private void HandleOnIntFailedToLoad(object sender, AdFailedToLoadEventArgs e)
        {
            Debug.LogError("Admob Cannot load interstitial: " + e.Message);
            SwiftRoutine.Start(WaitBeforeLoadAd(PrepareInterstitial));
        }
        private void HandleOnRewFailedToLoad(object sender, AdFailedToLoadEventArgs e)
        {
            Debug.LogError("Admob Cannot load rewarded: " + e.Message);
            SwiftRoutine.Start(WaitBeforeLoadAd(PrepareRewarded));
        }
        private void HandleOnAdLoaded(object sender, EventArgs e)
        {
            // Banners show as soon as they load; loaded interstitial and rewarded ads wait for
            // Show.
            if (sender == _bannerView) _bannerView.Show();
        }
    }
}
