/*
 * Window that presents one booster and activates it after a rewarded ad. Show fills the name,
 * description and icon from a BoosterConfig in one of two modes: timed boosters show a percentage
 * and a duration, while instant ones show an amount, which for gold comes from the player's total
 * gold. It also blocks merge dragging. OnWatchClick uses _activated against repeat taps and
 * disables the button while the ad runs; on success it activates the booster, sends an analytics
 * event and hides.
 */
using System;
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Profile;
using GalaxyMerge.Utils;
using ZalraTia;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using GalaxyMerge.Managers;

namespace GalaxyMerge.View.UI
{
    public class BoosterWindow : Window
    {
        [SerializeField] private TextMeshProUGUI _nameText;
        [SerializeField] private TextMeshProUGUI _descText;
        [SerializeField] private TextMeshProUGUI _durationText;
        [SerializeField] private TextMeshProUGUI _durationUnitText;
        [SerializeField] private GameObject _durationRoot;
        [SerializeField] private Image _icon;
        [SerializeField] private Button _watchAdButton;
        public GameObject ActivationButton;

        private BoosterConfig _booster;
        /// <summary>
        /// Set on the first watch click and cleared only when the ad fails, so a second tap while
        /// an ad runs does nothing.
        /// </summary>
        private bool _activated;


        protected override Type GetWindowType()
        {
            return typeof(BoosterWindow);
        }

        public void Show(BoosterConfig boosterConfig)
        {
            _booster = boosterConfig;
            _nameText.text = Local.Translate(boosterConfig.Name);
            // A positive Duration marks a timed booster.
            if (boosterConfig.Duration > 0)
            {
                _durationRoot.gameObject.SetActive(true);
                // Value is a fraction turned into a whole percent by truncation; for example, 0.25
                // gives 25 and 0.259 also gives 25.
                _descText.text = string.Format(Local.Translate(boosterConfig.Desc),
                    (int)(boosterConfig.Value * 100f));
                _durationText.text = boosterConfig.Duration.ToString();
                _durationUnitText.text = Local.Translate(boosterConfig.DurationUnitName);
            }
            else
            {
                if (boosterConfig.Type == BoosterType.Gold)
                {
                    // When total gold is zero or below, the stored total itself is set to 10000,
                    // so the preview is never empty; with Value 0.5 the description would then
                    // show an amount from 10000 × 0.5.
                    if (TotalGoldData.Data.TotalGold.GetValue() <= 0)
                    {
                        TotalGoldData.Data.TotalGold = new Model.SerializedBigInteger(new System.Numerics.BigInteger(10000));
                    }
                    var amount = TotalGoldData.Data.TotalGold.GetValue().MultiplyByFloat(boosterConfig.Value);
                    _descText.text = string.Format(Local.Translate(boosterConfig.Desc),
                                            amount.ToPrettyString());
                }
                else
                {
                    _descText.text = string.Format(Local.Translate(boosterConfig.Desc),
                                            boosterConfig.Amount.GetValue().ToPrettyString());
                }
                
                _durationRoot.gameObject.SetActive(false);
            }

            _icon.sprite = _booster.Icon;
            MergeController.Instance.CanDrag = false;
            // The button and flag are reset because a previous successful ad left _activated true.
            SetButtonActive(true);
            _activated = false;
            Show();
        }


        private void SetButtonActive(bool active)
        {
            _watchAdButton.interactable = active;
            _watchAdButton.image.color = _watchAdButton.image.color.SetAlpha(active ? 1f : 0.5f);
        }


        public void OnWatchClick()
        {
            if (_activated)
            {
                return;
            }

            _activated = true;
            SetButtonActive(false);
            WatchAd(success =>
            {
                // The button is enabled again whatever the result; only a failure clears
                // _activated so that the player can try again.
                SetButtonActive(true);
                if (success)
                {
                    BoosterController.Instance.ActivateBooster(_booster);
                    SingletonBehaviour<AnalyticsManager>.Instance.SendEventBooster(_booster.Name);
                    Hide();
                }
                else
                {
                    _activated = false;
                }
            });


        }

        private void WatchAd(Action<bool> callback)
        {
            Swift.Ads.Ad.Show(Swift.Ads.AdType.Rewarded,AdPlaces.TimeBooster,callback);
        }
    }
}
