/*
 * A component kept in a BehaviourPool: Init once after Instantiate, SetConfig on every pick;
 * an inactive object is a free one.
 */
using GalaxyMerge.Configs;
using UnityEngine;

namespace GalaxyMerge.Utils
{
    public abstract class PooledBehaviour<TConfig> : MonoBehaviour where TConfig : Config
    {
        public TConfig Config { get; private set; }
        public Rigidbody2D Body { get; private set; }
        public Transform CachedTransform { get; private set; }

        public virtual void Init()
        {
            CachedTransform = transform;
            Body = GetComponent<Rigidbody2D>();
        }

        public void SetConfig(TConfig config)
        {
            Config = config;
            OnConfigSetUp(config);
        }

        protected virtual void OnConfigSetUp(TConfig config)
        {
        }

        public void Pick()
        {
            gameObject.SetActive(true);
        }

        public void ReturnToPool()
        {
            if (Body != null)
            {
                Body.velocity = Vector2.zero;
            }
            gameObject.SetActive(false);
        }

        public bool IsActive()
        {
            return gameObject.activeSelf;
        }
    }
}
