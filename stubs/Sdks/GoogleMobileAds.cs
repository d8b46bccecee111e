// Stand-in for the Google Mobile Ads Unity plugin (legacy v3 API, GoogleMobileAds.Api): every load
// succeeds on the next frame; showing a loaded ad raises opening, then (rewarded video) the reward
// and closed on the next frame, after which the ad has to be loaded again.
using System;
using System.Collections;

#pragma warning disable CS0067 // the stand-in never fails a load nor leaves the app

namespace GoogleMobileAds.Api
{
	public enum AdPosition { Bottom }

	public class AdSize
	{
		public static readonly AdSize SmartBanner = new AdSize();
	}

	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build() => new AdRequest();
		}
	}

	public class AdFailedToLoadEventArgs : EventArgs
	{
		public string Message { get; set; }
	}

	public class Reward : EventArgs
	{
	}

	public static class MobileAds
	{
		public static void Initialize(string appId)
		{
			UnityEngine.Debug.Log($"[Ads] initialized, app {appId}");
		}
	}

	/// <summary>Shared behaviour of the stand-in ads: load on the next frame, show once per load.</summary>
	public abstract class StandInAd
	{
		private bool _loaded;
		private readonly string _kind;

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdOpening;
		public event EventHandler<EventArgs> OnAdClosed;
		public event EventHandler<EventArgs> OnAdLeavingApplication;

		protected StandInAd(string kind)
		{
			_kind = kind;
		}

		public bool IsLoaded() => _loaded;

		protected void Load(string adUnitId)
		{
			UnityEngine.Debug.Log($"[Ads] {_kind} {adUnitId} loading");
			NextFrame.Run(() =>
			{
				_loaded = true;
				OnAdLoaded?.Invoke(this, EventArgs.Empty);
			});
		}

		protected void ShowFullScreen(bool rewarded)
		{
			if (!_loaded)
			{
				UnityEngine.Debug.Log($"[Ads] {_kind} not loaded, nothing shown");
				return;
			}

			_loaded = false;
			UnityEngine.Debug.Log($"[Ads] {_kind} shown");
			OnAdOpening?.Invoke(this, EventArgs.Empty);
			NextFrame.Run(() =>
			{
				if (rewarded) OnRewarded();
				UnityEngine.Debug.Log($"[Ads] {_kind} closed");
				OnAdClosed?.Invoke(this, EventArgs.Empty);
			});
		}

		protected virtual void OnRewarded()
		{
		}
	}

	public class BannerView : StandInAd
	{
		private readonly string _adUnitId;

		public BannerView(string adUnitId, AdSize adSize, AdPosition position) : base("banner")
		{
			_adUnitId = adUnitId;
		}

		public void LoadAd(AdRequest request) => Load(_adUnitId);

		// A banner is only made visible or hidden; it opens nothing by itself.
		public void Show() => UnityEngine.Debug.Log("[Ads] banner visible");

		public void Hide() => UnityEngine.Debug.Log("[Ads] banner hidden");

		public void Destroy() => UnityEngine.Debug.Log("[Ads] banner destroyed");
	}

	public class InterstitialAd : StandInAd
	{
		private readonly string _adUnitId;

		public InterstitialAd(string adUnitId) : base("interstitial")
		{
			_adUnitId = adUnitId;
		}

		public void LoadAd(AdRequest request) => Load(_adUnitId);

		public void Show() => ShowFullScreen(false);

		public void Destroy() => UnityEngine.Debug.Log("[Ads] interstitial destroyed");
	}

	public class RewardBasedVideoAd : StandInAd
	{
		// One shared object, as the SDK's, kept across scene loads with its handlers; a new one (no handlers,
		// nothing loaded) only after Player.Reset, which stands for a new process (see NextFrame.OnDestroy).
		public static RewardBasedVideoAd Instance { get; private set; } = new RewardBasedVideoAd();

		public event EventHandler<Reward> OnAdRewarded;

		private RewardBasedVideoAd() : base("rewarded video")
		{
		}

		public void LoadAd(AdRequest request, string adUnitId) => Load(adUnitId);

		public void Show() => ShowFullScreen(true);

		internal static void Renew() => Instance = new RewardBasedVideoAd();

		protected override void OnRewarded()
		{
			UnityEngine.Debug.Log("[Ads] rewarded video watched to the end");
			OnAdRewarded?.Invoke(this, new Reward());
		}
	}

	/// <summary>A hidden object whose coroutines run the ads' answers on the next frame of the player loop.</summary>
	internal class NextFrame : UnityEngine.MonoBehaviour
	{
		private static NextFrame _host;

		public static void Run(Action action)
		{
			if (_host == null)
			{
				var go = new UnityEngine.GameObject("GoogleMobileAdsStandIn");
				DontDestroyOnLoad(go);
				_host = go.AddComponent<NextFrame>();
			}
			_host.StartCoroutine(AfterAFrame(action));
		}

		// The host is kept across scene loads, so only Player.Reset destroys it.
		private void OnDestroy() => RewardBasedVideoAd.Renew();

		private static IEnumerator AfterAFrame(Action action)
		{
			yield return null;
			action();
		}
	}
}
