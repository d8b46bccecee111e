/*
 * Base contract that Ad passes every call to. Callback is the state shared with Ad: Ad.Show sets
 * it and the subclass calls it when the ad closes.
 */
namespace Swift.Ads
{
    using System;

    public abstract class AdProvider
    {
        /// <summary>
        /// Ad.Show only overwrites this when it is given a callback, so a call without one leaves
        /// the previous callback in place.
        /// </summary>
        public Action<bool> Callback;
        
        public event Action<AdUnit> OnAdShown;
        public event Action<AdUnit> OnAdLoaded;
        public event Action<AdUnit> OnAdClosed;

        protected void AdShown(AdUnit unit, Action<bool> callback = null)
        {
            OnAdShown?.Invoke(unit);
        }

        protected void AdLoaded(AdUnit unit)
        {
            OnAdLoaded?.Invoke(unit);
        }

        protected void AdClosed(AdUnit unit)
        {
            OnAdClosed?.Invoke(unit);
        }

        public abstract void Show(AdUnit unit, AdPlaces adPlace);
        public abstract void Prepare(AdUnit unit);
        public abstract bool ReadyToShow(AdUnit unit);
        public abstract void Hide(AdUnit unit);
        public abstract void Init(AdsConfig config);
    }
}
