/*
 * Generic base for scrollable shop lists of configs of type T, drawn by items of type TI. On show,
 * SetItems takes configs from the subclass's GetConfigs and fills a pool of cloned items that only
 * grows, then sizes the container to fit. While listed with GlobalController, DoUpdate re-runs
 * SetItems and the free-item check at most once every three seconds. The result switches a "free"
 * flag on the shop icon animator. Showing the window blocks merge dragging and hiding it allows
 * dragging again.
 */
using System;
using System.Collections.Generic;
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Profile;
using GalaxyMerge.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace GalaxyMerge.View.UI
{
    public abstract class ShopWindow<T, TI> : Window, IGlobalControllerListener where TI : ShopItem<T>
    {
        [SerializeField] protected TI _itemPrefab;
        [SerializeField] protected RectTransform _container;
        [SerializeField] protected VerticalLayoutGroup _layoutGroup;
        [SerializeField] private Animator _shopIconAnim;
        protected readonly List<TI> _items = new(30);

        private bool _hasFreeItem;
        private bool _itemsWereSet;
        private float _lastFreeItemCheckTime;

        public List<TI> Items => _items;


        /// <summary>
        /// The prefab is initialised and deactivated so it only serves as the template for clones.
        /// Init also stamps the current time as a string into ShopData.LastAircraftForAdWatchTime.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            _itemPrefab.Init();
            _itemPrefab.gameObject.SetActive(false);
            GlobalController.Instance.AddListener(this);
            ShopData.Data.LastAircraftForAdWatchTime = DateTime.Now.ToString();
        }

        /// <summary>
        /// Pooled items are reused by index and new clones are made only for indices past the
        /// pool's end. For example, with 5 configs, a prefab 100 high and spacing 10, the first
        /// call creates 5 items and sets the height to 5*100 + 10*5 = 550. A later call with the
        /// same configs creates none.
        /// </summary>
        public void SetItems()
        {
            float itemHeight = _itemPrefab.Rect.rect.height;
            List<T> configs = GetConfigs();
            for (int i = 0; i < configs.Count; i++)
            {
                T config = configs[i];
                TI item;
                if (i < _items.Count)
                {
                    item = _items[i];
                }
                else
                {
                    item = Instantiate(_itemPrefab);
                    item.Init();
                    item.Rect.SetParent(_container);
                    item.Rect.localScale = Vector3.one;
                    item.Rect.localPosition = Vector3.zero;
                    _items.Add(item);
                    item.gameObject.SetActive(true);
                }

                item.SetUp(config);
            }

            // A missing layout group counts as zero spacing. The spacing term uses the pool size,
            // which can differ from configs.Count.
            float spacing = _layoutGroup == false ? 0 : _layoutGroup.spacing;
            _container.sizeDelta = new Vector2(_container.sizeDelta.x, configs.Count * itemHeight + spacing * _items.Count);
            _itemsWereSet = true;
            OnSetUpDone();
        }

        protected virtual void OnSetUpDone()
        {  }

        protected abstract List<T> GetConfigs();

        protected override void OnShow()
        { 
            base.OnShow();
            SetItems();
            AircraftController.Instance.Merger.CanDrag = false;
        }

        protected override void OnHide()
        {
            base.OnHide();
            CheckAvailableFreeItems();
            AircraftController.Instance.Merger.CanDrag = true;
        }

        public void SaveProfile()
        {  }

        public void Init(GlobalController controller)
        {  }

        public void Prepare()
        { 
            CheckAvailableFreeItems();
        }

        /// <summary>
        /// Only changes of state reach the animator. Going from false to free sets "free" true,
        /// going from true to none sets it false, and an unchanged state makes no call. With no
        /// animator assigned, _hasFreeItem is not updated either.
        /// </summary>
        private void CheckAvailableFreeItems()
        {
            if (_shopIconAnim == null)
            {
                return;
            }

            bool freeWasTrue = _hasFreeItem;

            _hasFreeItem = false;
            foreach (TI item in Items)
            {
                if (item.CanBuyForFree())
                {
                    _hasFreeItem = true;

                    if (freeWasTrue)
                    {
                        break;
                    }

                    _shopIconAnim.SetBool("free", true);
                    break;
                }
            }

            if (!_hasFreeItem && freeWasTrue)
            {
                _shopIconAnim.SetBool("free", false);
            }
        }

        /// <summary>
        /// _lastFreeItemCheckTime starts at 0, so the first refresh runs once Time.time passes 3
        /// seconds. Items are refreshed only after SetItems has run once, so a shop that was never
        /// opened is not populated here.
        /// </summary>
        public void DoUpdate()
        {
            if ((Time.time - _lastFreeItemCheckTime) > 3f)
            {
                _lastFreeItemCheckTime = Time.time;

                if (_itemsWereSet)
                {
                    SetItems();
                }

                CheckAvailableFreeItems();
            }
        }
    }
}
