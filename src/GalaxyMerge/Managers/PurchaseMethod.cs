/*
 * Drives a buy button for one kind of purchase config. Subclasses decide whether the item can be
 * bought, how to charge for it and whether the method applies, while the base class sets the look.
 * SetUp dims the listed elements and the button to half alpha when CanBuy fails and shows BUY.
 * SetFree shows a full-alpha FREE button instead. SetUp clears IsFree, so SetFree has to follow it
 * for the free state to stick.
 */
using System;
using GalaxyMerge.Utils;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace GalaxyMerge.Managers
{
    [Serializable]
    public class ElementWithAlpha
    {
        public TextMeshProUGUI Text;
        public Image Image;
        
        /// <summary>
        /// Alpha seen on the first SetUp, used as the full-strength value from then on.
        /// </summary>
        public float StartAlpha { get; set; }
    }

    public abstract class PurchaseMethod<T> : MonoBehaviour
    {
        [SerializeField]
        protected TextMeshProUGUI PriceText;
        [SerializeField]
        protected TextMeshProUGUI BuyButtonText;
        [SerializeField]
        protected Button BuyButton;
        [SerializeField]
        protected ElementWithAlpha[] ElementsWithAlpha;
        
        private bool _setUp = false;

        public bool IsFree { get; set; }

        public abstract bool CanBuy(T config);
        public abstract void Charge(T config, Action<bool> callback);
        public abstract bool IsActive(T config);
        public abstract void SetActive(bool active);

        public virtual void SetUp(T config)
        {
            // Start alphas are captured only once: a second capture after dimming would read 0.4
            // from a 0.8 element and halve it again to 0.2.
            if (!_setUp)
            {
                _setUp = true;
                foreach (var el in ElementsWithAlpha)
                {
                    // When both are set, the image's alpha is stored and also applied to the text.
                    if (el.Image)
                        el.StartAlpha = el.Image.color.a;
                    else 
                        el.StartAlpha = el.Text.color.a;
                }
            }

            var canBuy = CanBuy(config);

            foreach (var el in ElementsWithAlpha)
            {
                if (el.Text)
                    el.Text.color = el.Text.color.SetAlpha(canBuy ? el.StartAlpha : el.StartAlpha * 0.5f);
                if (el.Image)
                    el.Image.color = el.Image.color.SetAlpha(canBuy ? el.StartAlpha : el.StartAlpha * 0.5f);
            }

            BuyButtonText.text = "BUY";
            BuyButton.image.color =
                canBuy ? BuyButton.image.color.SetAlpha(1) : BuyButton.image.color.SetAlpha(0.5f);

            IsFree = false;
        }
        
        public virtual void SetFree()
        {
            IsFree = true;
            
            BuyButton.image.color = BuyButton.image.color.SetAlpha(1);
            BuyButtonText.text = "FREE";
            PriceText.color = PriceText.color.SetAlpha(1);
        }
    }
}
