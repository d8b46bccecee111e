/*
 * Keeps a growing list of instances of one prefab and hands out instances that are not active. The
 * constructor fills it with capacity instances. Each new instance gets Init and then ReturnToPool
 * before it is listed. Pick scans the list in order for the first inactive instance and calls its
 * Pick. If none is free it creates one more, so Pick never fails and the pool never shrinks.
 */
using System.Collections.Generic;
using UnityEngine;
using GalaxyMerge.Configs;

namespace GalaxyMerge.Utils
{
    public class BehaviourPool<T, TC> where T : PooledBehaviour<TC> where TC : Config
    {
        private readonly List<T> _instances;
        
        private readonly T _prefab;

        public T Prefab => _prefab;

        public BehaviourPool(T prefab, int capacity)
        {
            _prefab = prefab;
            _instances = new List<T>(capacity);
            for (var i = 0; i < capacity; i++)
            {
                CreateInstance();
            }
        }

        private T CreateInstance()
        {
            T instance = Object.Instantiate(_prefab);
            instance.Init();
            // A new instance starts returned to the pool, so IsActive reports it as free until
            // Pick is called.
            instance.ReturnToPool();
            _instances.Add(instance);
            return instance;
        }

        public void IncreaseSize(int amount)
        {
            for (int i = 0; i < amount; i++)
            {
                CreateInstance();
            }
        }

        public T Pick()
        {
            // This is a linear scan, so picking costs grow with the total number of instances ever
            // created.
            foreach (var instance in _instances)
            {
                if (instance.IsActive()) continue;
                instance.Pick();
                return instance;
            }

            // no free instance, create new instance;
            T obj = CreateInstance();
            obj.Pick();
            return obj;
        }
    }
}
