/*
 * A shop entry for one upgrade: icon, translated name and description, level label, level pips and
 * an upgrade button. Init gathers the UpgradeNode pips. SetUp reads the saved level and the
 * next-level multiplier from UpgradeData. A purchase upgrades the saved data, refreshes aircraft
 * configs and the upgrades window, then sends an analytics event.
 */
using System.Collections.Generic;
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Profile;
using GalaxyMerge.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GalaxyMerge.View.UI
{
    public class UpgradeShopItem : ShopItem<UpgradeConfig>
    {
        [SerializeField]
        private Image _boosterIcon;

        [SerializeField]
        private TextMeshProUGUI _descText;

        [SerializeField]
        private TextMeshProUGUI _nameText;

        [SerializeField]
        private TextMeshProUGUI _levelText;

        [SerializeField]
        private GameObject _upgradeButton;

        private List<UpgradeNode> _upgradeNodes = new List<UpgradeNode>();

        public GameObject UpgradeButton => _upgradeButton;

        public override void Init()
        {
            base.Init();
            GetComponentsInChildren(_upgradeNodes);
            // After reversing, index 0 is the last node found in the hierarchy. The loop in SetUp
            // fills pips from that end.
            _upgradeNodes.Reverse();
        }

        public override void SetUp(UpgradeConfig config)
        {
            base.SetUp(config);

            _boosterIcon.sprite = config.Icon;

            UpgradeData.UpgradeSnapshot upgradeData = UpgradeData.GetUpgradeData(config);
            float nextLevelMultiplier = UpgradeData.GetNextLevelMultiplier(config);

            _nameText.text = Local.Translate(config.Name);
            // Shows the stored level plus 2, so a saved Level of 0 displays "LVL 2".
            _levelText.text = $"{Local.Translate("LVL")}  {upgradeData.Level + 2}";
            // The multiplier becomes a whole percent inserted into the description, so 0.157
            // becomes "15".
            _descText.text = string.Format(Local.Translate(config.Description), Mathf.FloorToInt(nextLevelMultiplier * 100).ToString());

            // The button stays visible while Level is below MaxLevel-1. With MaxLevel 5, it hides
            // once Level reaches 4.
            _upgradeButton.SetActive(upgradeData.Level < config.MaxLevel - 1);

            for (int i = 0; i < _upgradeNodes.Count; i++)
            {
                _upgradeNodes[i].gameObject.SetActive(i < config.MaxLevel);
                // Pips 0 through Level are filled: Level 2 fills three pips. Pips past MaxLevel
                // are hidden.
                _upgradeNodes[i].SetUpgraded(i <= upgradeData.Level);
            }
        }   

        protected override void OnItemPurchaseSuccess(PurchaseMethod<UpgradeConfig> purchaseMethod)
        {
            UpgradeData.Upgrade(Item);
            AircraftController.Instance.UpdateConfigs();
            Window.Get<UpgradesWindow>().UpdateUpgradeItems();
            AnalyticsManager.Instance.SendEventBuyUpgrade(Item.Name);
        }
    }
}
