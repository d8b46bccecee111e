/*
 * Fills an in-app purchase shop entry from its config: icon, value, store price, profit percent,
 * popular star and a particle effect. Shared purchase handling comes from the ShopItem base. A
 * successful purchase only writes a log line here.
 */
using GalaxyMerge.Configs;
using GalaxyMerge.Managers;
using GalaxyMerge.Utils;
using Swift.Purchaser;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GalaxyMerge.View.UI
{
    public class InappShopItem : ShopItem<InappConfig>
    {
        [SerializeField]
        private Image _icon;

        [SerializeField]
        private GameObject _valueGo;

        [SerializeField]
        private TMP_Text _valueText;

        [SerializeField]
        private TMP_Text _priceText;

        [SerializeField]
        private GameObject _profitGo;

        [SerializeField]
        private TMP_Text _profitText;

        [SerializeField]
        private GameObject _starGo;

        [SerializeField]
        private GameObject _particleGo;

        public override void SetUp(InappConfig config)
        {
            base.SetUp(config);

            _icon.sprite = config.Icon;

            // The value badge is hidden when Value is zero or less, but the text is still written.
            _valueGo.SetActive(config.Value > 0);
            _valueText.text = config.Value.ToString();

            // The price text comes from SwiftPurchaser for the config's Product, not from the
            // config.
            _priceText.text = SwiftPurchaser.Instance.GetPriceString(config.Product);

            _profitGo.SetActive(config.Profit > 0);
            // ReSharper disable once StringLiteralTypo
            _profitText.text = "+" + config.Profit + "%";

            _starGo.SetActive(config.Popular > 0);
            // Only non-gift entries turn the particle off. For gifts, the object keeps whatever
            // state it already has.
            if (config.InappType != InappType.Gift)
            {
                _particleGo.SetActive(false);
            }
        }

        protected override void OnItemPurchaseSuccess(PurchaseMethod<InappConfig> purchaseMethod)
        {
            Debug.Log("Inapp was bought");
        }
    }
}
