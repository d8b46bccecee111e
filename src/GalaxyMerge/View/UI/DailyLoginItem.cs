/*
 * Shows one day of the daily login calendar and grants that day's reward. SetUp fills the day
 * label, description and reward prefab, and marks the item as received when the saved current day
 * is past this day. RecieveItem grants the reward by calling the purchase-success hook directly
 * rather than through the shared OnBuyClick path. ActivateReward uses the config's RewardType to
 * add a booster, a boxed aircraft, gems or credits.
 */
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Profile;
using GalaxyMerge.Utils;
using SwiftGoogleSheetParser;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GalaxyMerge.View.UI
{
    public class DailyLoginItem : ShopItem<DailyLoginConfig>
    {
        [SerializeField]
        private Transform _rewardHolder;

        [SerializeField]
        private Image _recievedImage;

        [SerializeField]
        private Image _availableImage;

        [SerializeField]
        private TMP_Text _dayText;

        [SerializeField]
        private TMP_Text _descText;

        [SerializeField]
        private bool _recieved;

        private GameObject _rewardGO;

        private DailyLoginConfig _config;
        
        public override void SetUp(DailyLoginConfig config)
        {
            base.SetUp(config);
            _config = config;

            // The reward prefab is created only once per item, so calling SetUp again with another
            // config keeps the first prefab.
            if (_rewardGO == null && config.Prefab != null)
            {
                _rewardGO = Instantiate(config.Prefab, _rewardHolder);
            }

            _dayText.text = "Day " + config.Day;
            _descText.text = config.Description;

            // A day counts as received only when it is strictly before the saved current day. For
            // example, with CurrentDay 3, day 2 is received but day 3 is not. The available
            // highlight is always cleared here; SetAvailable turns it back on.
            _recieved = DailyLoginData.Data.CurrentDay > config.Day;
            _recievedImage.gameObject.SetActive(_recieved);
            _availableImage.gameObject.SetActive(false);
        }

        public void RecieveItem()
        {
            // Passes null as the purchase method, so the override below must not use its argument.
            OnItemPurchaseSuccess(null);
            _recievedImage.gameObject.SetActive(true);
            _availableImage.gameObject.SetActive(false);
        }

        protected override void OnItemPurchaseSuccess(PurchaseMethod<DailyLoginConfig> purchaseMethod)
        {
            _recieved = true;
            ActivateReward();
        }

        private void ActivateReward() 
        {
            switch (_config.RewardType) 
            {
                case RewardType.Booster:
                    BoosterConfig booster = BoosterConfigManager.Instance.GetById(_config.RewardId);
                    BoosterController.Instance.ActivateBooster(booster);
                    break;
                case RewardType.Box:
                    
                    // The aircraft comes from the FreeAircraft level set on the config of the
                    // highest level owned. For example, if the level-10 config has FreeAircraft 7,
                    // a level-7 aircraft is added.
                    int freeAircraftLevel = AircraftConfigManager.Instance.GetByLevel(ShopData.Data.HighestAircraftLevel).FreeAircraft;
                    var freeAircraftConfig = AircraftConfigManager.Instance.GetByLevel(freeAircraftLevel);
                    BoxConfig boxConfig = BoxConfigManager.Instance.GetById(_config.RewardId); 
                    // Amount is rounded up to a whole count, so 2.3 becomes 3.
                    AircraftController.Instance.AddAircraftToEmptySlot(freeAircraftConfig, true, boxConfig, Mathf.CeilToInt(_config.Amount));
                    
                    break;
                case RewardType.Gems:
                    ShopManager.Instance.Gems += new System.Numerics.BigInteger(_config.Amount);
                    break;
                case RewardType.Credits:
                    // Amount scales the total gold rather than being a fixed sum, so 0.5 grants
                    // half of TotalGold.
                    ShopManager.Instance.Gold += TotalGoldData.Data.TotalGold.GetValue().MultiplyByFloat(_config.Amount);
                    break;
            }
        }
        public void SetAvailable() 
        {
            _recievedImage.gameObject.SetActive(false);
            _availableImage.gameObject.SetActive(true);
        }
    }
}
