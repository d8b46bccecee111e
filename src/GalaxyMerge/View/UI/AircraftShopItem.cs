using System;
using GalaxyMerge.Behaviours;
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Profile;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GalaxyMerge.View.UI
{
    public class AircraftShopItem : ShopItem<AircraftConfig>
    {
        [SerializeField]
        private Image _icon;

        [SerializeField]
        private TMP_Text _nameText;

        [SerializeField]
        private TMP_Text _levelText;

        [SerializeField]
        private TMP_Text _dpsText;

        public override void SetUp(AircraftConfig config)
        {
            base.SetUp(config);

            AircraftBehaviour prefab = AircraftController.Instance.GetPrefab(config);
            _icon.sprite = ShopManager.Instance.IsUnlocked(config) ? prefab.SmallSprite : prefab.LockedSprite;
            _nameText.text = Local.Translate(config.AircraftName);
            _levelText.text = $"{Local.Translate("LVL")} {config.Level}";
            _dpsText.text = config.DPS.GetValue().ToPrettyString();
        }

        protected override void OnItemPurchaseSuccess(PurchaseMethod<AircraftConfig> purchaseMethod)
        {
            // Once every FreeUpgradeFrequency minutes the bought aircraft comes with the offer to upgrade
            // it by FreeUpgradeLevelsAmount levels, up to the highest level reached; the offer delivers it.
            int upgradedLevel = Item.Level + GlobalConfigManager.Main.FreeUpgradeLevelsAmount;
            if (upgradedLevel <= ShopData.Data.HighestAircraftLevel &&
                ShopData.GetSecondsSince(ShopData.Data.LastFreeUpgradeTime) > GlobalConfigManager.Main.FreeUpgradeFrequency * 60)
            {
                ShopData.Data.LastFreeUpgradeTime = DateTime.Now.ToString();
                AircraftData.UpgradeAircraftPrice(Item);
                Window.Get<FreeUpgradeWindow>().Show(Item, AircraftConfigManager.Instance.GetByLevel(upgradedLevel));
                return;
            }

            AircraftController.Instance.BuyAircraft(Item);
        }
    }
}
