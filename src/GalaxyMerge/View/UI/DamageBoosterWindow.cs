/*
 * Shows the damage booster's remaining time as a fill bar and an m:ss timer, and lets the player
 * add booster time by spending gems or by watching a rewarded ad. Init subscribes FillBar to the
 * booster manager's time-change event and reads the full-bar time and the gem price from the
 * global config. Both purchase paths go through AddTime, which sets a flag and starts a coroutine
 * that feeds the extra time into the manager over about one second. When the window is hidden with
 * that flag set, a side-bar message shows the current multiplier once.
 */
using GalaxyMerge.Configs;
using GalaxyMerge.Managers;
using GalaxyMerge.UI;
using GalaxyMerge.Utils;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GalaxyMerge.View.UI
{
    public class DamageBoosterWindow : Window
    {
        public GameObject GemButton;
        /// <summary>
        /// Time that stands for a full bar. Init replaces this default with the config value, and
        /// every fill amount is a time divided by it.
        /// </summary>
        private float x3start = 120;
        [SerializeField] Image _damageBar;
        [SerializeField] TMP_Text _timer;
        [SerializeField] TMP_Text _gemPrice;

        public Action OnBuyForGems;
        private bool _timeAdded = false;

        protected override Type GetWindowType()
        {
            return typeof(DamageBoosterWindow);
        }

        protected override void Init()
        {
            base.Init();

            _damageBar.fillAmount = 0;
            DamageBoosterManager.Instance.OnDamageBoosterTimeChange += FillBar;

            x3start = GlobalConfigManager.Main.DamageBoosterMultiplyTime;

            _timer.text = "0:00";
            _gemPrice.text = GlobalConfigManager.Main.DamageBoosterGemPrice.ToString();
        }

        private void FillBar()
        {
            var time = DamageBoosterManager.Instance.CurrentTime;

            _damageBar.fillAmount = time / x3start;
            // Seconds are rounded up before splitting, so 65.3 becomes 66 and shows as 1:06. The
            // else branch pads single-digit seconds with a zero.
            int minutes = Mathf.CeilToInt(time) / 60;
            int seconds = Mathf.CeilToInt(time) % 60;

            if (seconds >= 10)
            {
                _timer.text = minutes + ":" + seconds;
            }
            else
            {
                _timer.text = minutes + ":0" + seconds;
            }

            if (time <= 0)
            {
                _timer.text = "0:00";
            }
        }

        private bool CanBuyForGems()
        {
            return ShopManager.Instance.Gems >= GlobalConfigManager.Main.DamageBoosterGemPrice;
        }

        public void OnBuyForGemsClick()
        {
            if (CanBuyForGems())
            {
                // Gems are deducted and the profile is saved before the event fires and the time
                // is added. With too few gems, nothing happens.
                ShopManager.Instance.Gems -= GlobalConfigManager.Main.DamageBoosterGemPrice;
                ShopManager.Instance.SaveProfile();

                OnBuyForGems?.Invoke();
                AddTime(GlobalConfigManager.Main.DamageBoosterGemTime);
            }
        }

        public void OnBuyForAdClick()
        {
            Swift.Ads.Ad.Show(Swift.Ads.AdType.Rewarded, AdPlaces.DamageBooster, OnAdFinished);
        }

        public void OnAdFinished(bool finished)
        {
            if (finished)
            {
                AddTime(GlobalConfigManager.Main.DamageBoosterAdTime);
            }
        }

        private void AddTime(float timeToAdd)
        {
            // Read by OnHide to decide whether to show the multiplier message.
            _timeAdded = true;

            SwiftRoutine.Start(AddTimeCoroutine(timeToAdd));
        }

        protected override void OnHide()
        {
            base.OnHide();

            if (_timeAdded)
            {
                SideBarMessage.Instance.ShowMessage("X" + DamageBoosterManager.Instance.CurrentMultiplier, 3f, 140f);
                _timeAdded = false;
            }
        }

        private IEnumerator AddTimeCoroutine(float timeToAdd)
        {
            float currTime = DamageBoosterManager.Instance.CurrentTime;
            float remainingTime = timeToAdd;

            while (remainingTime > 0)
            {
                // Each frame adds timeToAdd times deltaTime, capped at what is left, so the whole
                // amount arrives in about one second. For example, 60 seconds at a 0.02 frame time
                // adds 1.2 per frame over 50 frames.
                float step = Mathf.Min(timeToAdd * Time.deltaTime, remainingTime);
                currTime += step;
                DamageBoosterManager.Instance.CurrentTime += step;

                remainingTime -= step;

                // The bar follows the local running total, which started from the manager's time
                // when the coroutine began.
                _damageBar.fillAmount = currTime / x3start;

                yield return null;
            }
            

            yield return null;
        }
    }
}
