/*
 * Fills a scrolling shop list with one row per configuration entry, reusing existing rows and
 * cloning a hidden prefab for the rest, then stretches the container to fit. Subclasses supply the
 * entries through GetConfigs and can react after each fill through OnSetUpDone. Once the list has
 * been filled, DoUpdate refreshes it about every three seconds and rechecks whether any row can be
 * taken for free. The shop icon's free animation is switched only when that answer changes.
 */
using System;
using System.Collections.Generic;
using GalaxyMerge.Controllers;
using GalaxyMerge.Profile;
using static GalaxyMerge.Profile.ShopData;
using GalaxyMerge.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace GalaxyMerge.View.UI
{
    public abstract class ShopWindowPanel<T, TI> : MonoBehaviour, IGlobalControllerListener where TI : ShopItem<T>
    {
        [SerializeField] protected TI _itemPrefab;
        [SerializeField] protected RectTransform _container;
        [SerializeField] protected VerticalLayoutGroup _layoutGroup;
        [SerializeField] private Animator _shopIconAnim;
        
        private bool _hasFreeItem;
        protected readonly List<TI> _items = new List<TI>(30);
        private bool _itemsWereSet;
        private float _lastFreeItemCheckTime;

        protected abstract List<T> GetConfigs();
        public List<TI> Items => _items;

        public virtual void Init()
        {
            // The prefab is initialised and hidden so it serves only as a template; clones are
            // activated in SetItems.
            _itemPrefab.Init();
            _itemPrefab.gameObject.SetActive(false);
            GlobalController.Instance.AddListener(this);

            // Records the current time, as a string, in the shop profile data each time the panel
            // is initialised.
            ProfileNode<ShopDataContainer, ShopData>.Data.LastAircraftForAdWatchTime = DateTime.Now.ToString();
        }

        public void SetItems()
        {
            var height = _itemPrefab.Rect.rect.height;
            var configs = GetConfigs();

            for (var i = 0; i < configs.Count; i++)
            {
                var config = configs[i];

                TI item;
                
                // Rows are matched to configs by index, so existing rows are reused and only the
                // shortfall is instantiated; repeated refreshes don't create duplicates.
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

            var spacing = _layoutGroup ? _layoutGroup.spacing : 0;
            // For example, 5 configs with a prefab height of 100, spacing of 10 and 5 rows give a
            // height of 5 × 100 + 10 × 5 = 550.
            _container.sizeDelta = new Vector2(_container.sizeDelta.x, configs.Count * height + spacing * _items.Count);
            _itemsWereSet = true;
            OnSetUpDone();
        }
        
        protected virtual void OnSetUpDone()
        {
            
        }
        
        public void Hide()
        {
            gameObject.SetActive(false);
        }

        protected void OnShow()
        {
            SetItems();
            // Stops the merger from accepting drags while the shop is shown.
            AircraftController.Instance.Merger.CanDrag = false;
        }

        public void Show()
        {
            gameObject.SetActive(true);
            CheckAvailableFreeItems();
        }

        public void SaveProfile()
        {
           
        }

        public void Init(GlobalController controller)
        {
            
        }

        public void Prepare()
        {
            CheckAvailableFreeItems();
        }
        
        private void CheckAvailableFreeItems()
        {
            if (_shopIconAnim == null) return;

            // The previous state is kept so the animator changes only on a transition: false to
            // true turns "free" on, true to false turns it off, and an unchanged state leaves it
            // alone.
            var hadFreeItem = _hasFreeItem;
            _hasFreeItem = false;
            foreach (var item in Items)
            {
                if (!item.CanBuyForFree()) continue;
                _hasFreeItem = true;
                if (hadFreeItem)
                    break;
                _shopIconAnim.SetBool("free", true);
                break;
            }

            if (_hasFreeItem || !hadFreeItem)
                return;
            _shopIconAnim.SetBool("free", false);
        }
        
        public void DoUpdate()
        {
            // The stamp starts at zero, so the first refresh happens once Time.time passes three
            // seconds.
            if (Time.time - _lastFreeItemCheckTime > 3)
            {
                _lastFreeItemCheckTime = Time.time;
                // Rows are refreshed only after SetItems has already run, so the timer never
                // builds the list by itself.
                if (_itemsWereSet)
                {
                    SetItems();
                }
                CheckAvailableFreeItems();
            }
        }
    }
}
