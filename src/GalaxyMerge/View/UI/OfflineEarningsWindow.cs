/*
 * Shows gold earned while the player was away and lets them multiply it once: gems buy the
 * configured multiplier, and a rewarded ad doubles it. Show fills in prices, caps and the amount,
 * then counts the amount up alongside a slider. If no ad is ready, it hides the tap-to-close
 * control for a few seconds while checking each second for an ad. Either multiplier path sets
 * _doubled, hides both buttons and animates the count to the new amount. ApplyBonus grants the
 * gold on hide or on application quit, then zeroes the pending amount.
 */
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Utils;
using System;
using System.Collections;
using System.Numerics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GalaxyMerge.View.UI
{
    public class OfflineEarningsWindow : Window
    {
        [SerializeField] Button _adDoubleButton;
        [SerializeField] Button _gemsDoubleButton;
        [SerializeField] GameObject _tapToCloseGO;
        [SerializeField] TextMeshProUGUI _amountText;
        [SerializeField] TextMeshProUGUI _gemDoublePriceText;
        [SerializeField] TextMeshProUGUI _gemDoubleMultiplierText;
        [SerializeField] AnimationCurve _bounceCurve;
        [SerializeField] private float _bounceAnimTime = 0.5f;
        [SerializeField] private Slider _earningsSlider;
        [SerializeField] private TMP_Text _maxHoursText;
        [SerializeField] private TMP_Text _maxEarningsText;

        private BigInteger _amount;
        private BigInteger _maxAmount;
        /// <summary>
        /// Set by either multiplier path. Both click handlers return early once it is true, so the
        /// reward can be multiplied only once.
        /// </summary>
        private bool _doubled = false;

        /// <summary>
        /// Seconds the close control stays hidden when no ad is ready at show time.
        /// </summary>
        [SerializeField] private float _windowLockIfNoAds = 5;
        private float _disabledButtonAlpha = 0.35f;

        protected override Type GetWindowType()
        {
            return typeof(OfflineEarningsWindow);
        }

        public void Show(BigInteger amount, BigInteger maxAmount)
        {
            _gemDoublePriceText.text = GlobalConfigManager.Main.OfflineEarningsGemDoublePrice.ToString();
            _gemDoubleMultiplierText.text = "x " + GlobalConfigManager.Main.OfflineEarningsGemDoubleMultiplier;
            // The gem button is dimmed but still clickable. OnDoubleForGemsClick checks the
            // balance itself.
            _gemsDoubleButton.image.SetAlpha(ShopManager.Instance.Gems >= GlobalConfigManager.Main.OfflineEarningsGemDoublePrice ? 1 : _disabledButtonAlpha);
            _amount = amount;
            _maxAmount = maxAmount;

            _maxHoursText.text = GlobalConfigManager.Main.OfflineEarningsMaxHours + "h";
            _maxEarningsText.text = maxAmount.ToPrettyString();

            _amountText.text = amount.ToFracturedPrettyString();
            _amountText.transform.localScale = Vector3.one;
            
            Show();
            StartCoroutine(EarningsAnim(0, amount));
            print(amount);
            SoundManager.Instance.PlaySound("goldLogin");

            _adDoubleButton.image.SetAlpha(GlobalController.Instance.AdsAreReady() ? 1 : _disabledButtonAlpha);
            _adDoubleButton.interactable = GlobalController.Instance.AdsAreReady();
            _tapToCloseGO.SetActive(true);

            if (!GlobalController.Instance.AdsAreReady())
            {
                StartCoroutine(LockExit());
            }
        }

        private IEnumerator LockExit()
        {
            float t = 0;

            GlobalController.Instance.AdsAreReady();
            _tapToCloseGO.SetActive(false);

            // Checks once per second. With the default of 5, the loop ends after five checks or as
            // soon as an ad is ready, which re-enables the ad button. Either way, the close
            // control ends up visible.
            while (t < _windowLockIfNoAds)
            {
                yield return new WaitForSeconds(1);

                t++;

                if (GlobalController.Instance.AdsAreReady())
                {
                    _adDoubleButton.image.SetAlpha(1);
                    _adDoubleButton.interactable = true;
                    _tapToCloseGO.SetActive(true);
                    break;
                }
            }

            _tapToCloseGO.SetActive(true);
            yield return null;
        }

        public void OnDoubleForGemsClick()
        {
            if (_doubled)
            {
                return;
            }

            if (ShopManager.Instance.Gems >= GlobalConfigManager.Main.OfflineEarningsGemDoublePrice)
            {
                ShopManager.Instance.Gems -= GlobalConfigManager.Main.OfflineEarningsGemDoublePrice;
                DoubleAmount(GlobalConfigManager.Main.OfflineEarningsGemDoubleMultiplier);
                ShopManager.Instance.SaveProfile();
            }

            
        }

        public void OnDoubleForAdClick()
        {
            if (_doubled)
            {
                return;
            }

            Swift.Ads.Ad.Show(Swift.Ads.AdType.Rewarded, AdPlaces.Timewarp, OnRewShown);
        }

        public void OnRewShown(bool finished)
        {
            if (!finished)
            {
                return;
            }

            // The ad path always doubles, while the gem path uses the configured multiplier.
            DoubleAmount(2);
        }

        protected override void OnHide()
        {
            base.OnHide();
            ApplyBonus();
        }

        private void OnApplicationQuit()
        {
            Debug.Log("Application was completely closed and offline bonus was applied");
            ApplyBonus();
        }

        private void ApplyBonus()
        {
            ShopManager.Instance.Gold += _amount;
            GoldEarningController.Instance.AddTotalGold(_amount);
            // Zeroed after granting, so a later call, such as quitting after the window was
            // hidden, adds nothing more.
            _amount = 0;
            GlobalController.Instance.SaveProfile();
        }

        private void DoubleAmount(int multiplier)
        {
            _doubled = true;
            // For example, 500 gold with a multiplier of 3 animates to 1500, and 1500 becomes the
            // amount ApplyBonus grants.
            StartCoroutine(DoublingAnim(_amount * multiplier));

            _gemsDoubleButton.gameObject.SetActive(false);
            _adDoubleButton.gameObject.SetActive(false);
        }

        private IEnumerator EarningsAnim(BigInteger from, BigInteger to)
        {
            float duration = 1.5f;

            float dt = Time.deltaTime;
            // The step size is fixed from the first frame's delta time. At 0.02 seconds, the count
            // moves in 1.5 / 0.02 = 75 equal steps, and the loop subtracts that same dt each
            // frame. So it runs about 75 frames before the final text snaps to the target.
            var step = (to - from).DivideByFloat(duration / dt) ;

            while (duration > 0)
            {
                _amountText.text = from.ToFracturedPrettyString();
                from += step;

                duration -= dt;
                // The slider shows progress toward the offline earnings cap.
                _earningsSlider.value = from.DivideFloat(_maxAmount);
                yield return null;
            }

            _amountText.text = to.ToFracturedPrettyString();
        }

        private IEnumerator DoublingAnim(BigInteger newAmount)
        {
            StartCoroutine(EarningsAnim(_amount, newAmount));
            // The stored amount switches to the new value at once, while the text is still
            // counting up, so hiding mid-animation grants the new amount.
            _amount = newAmount;

            Transform textTransform = _amountText.transform;

            yield return null;

            textTransform.localScale = Vector3.one;
        }
    }
}
