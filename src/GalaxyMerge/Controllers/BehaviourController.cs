/*
 * Keeps one object pool per config id for a kind of pooled behaviour, built from prefabs in an
 * asset bundle, and gives subclasses hooks to init, prepare and save. Init stores the global
 * controller and rebuilds every pool from GetConfigs, so the pools exist only after Init.
 * PickFromPool then takes an instance for a config's id and applies that config to it.
 */
using System.Collections.Generic;
using GalaxyMerge.Behaviours;
using GalaxyMerge.Configs;
using GalaxyMerge.Managers;
using GalaxyMerge.Utils;
using UnityEngine;

namespace GalaxyMerge.Controllers
{
    public abstract class BehaviourController<TBehaviour, TConfig, TController> : SingletonBehaviour<TController>, IGlobalControllerListener
        where TBehaviour : PooledBehaviour<TConfig>
        where TConfig : Config
        where TController : BehaviourController<TBehaviour, TConfig, TController>
    {
        [SerializeField] private AssetBundleLoader _assetLoader;
        [SerializeField] private int _poolCapacity = 25;
        private readonly Dictionary<string, BehaviourPool<TBehaviour, TConfig>> _poolDict =
            new Dictionary<string, BehaviourPool<TBehaviour, TConfig>>();
        protected GlobalController Controller { get; private set; }
        
        public abstract List<TConfig> GetConfigs();

        private void InitializePools()
        {
            _poolDict.Clear();
            foreach (TConfig config in GetConfigs())
            {
                TBehaviour prefab = _assetLoader.LoadAsset<GameObject>(config.Id)?.GetComponent<TBehaviour>();
                // Configs without a matching bundle asset get no pool, so later GetPool or
                // PickFromPool calls for that id throw.
                if (prefab == null)
                {
                    Debug.LogError("Behaviour of type " + typeof(TBehaviour).Name + " with name " + config.Id + " is not present in the asset bundle! Consider adding and rebuilding it");
                    continue;
                }
                BehaviourPool<TBehaviour, TConfig> pool = new BehaviourPool<TBehaviour, TConfig>(prefab.GetComponent<TBehaviour>(), _poolCapacity);
                _poolDict.Add(config.Id, pool);
            }
        }

        public virtual void Init(GlobalController controller)
        {
            Controller = controller;
            InitializePools();
        }
        
        public void IncreasePool(string id, int amount)
        {
            // Unknown ids are ignored here, unlike GetPool and PickFromPool.
            if (!_poolDict.ContainsKey(id)) return;
            _poolDict[id].IncreaseSize(amount);
        }

        public BehaviourPool<TBehaviour, TConfig> GetPool(string id)
        {
            return _poolDict[id];
        }

        public TBehaviour PickFromPool(TConfig config)
        {
            var item = _poolDict[config.Id].Pick();
            item.SetConfig(config);
            return item;
        }

        public virtual void SaveProfile()
        {
        }

        public virtual void Prepare()
        {
        }

        public void DoUpdate()
        {

        }
    }
}
