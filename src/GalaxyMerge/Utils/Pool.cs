using System;
using System.Collections.Generic;

namespace GalaxyMerge.Utils
{
    /// <summary>
    /// Pool of plain objects; items leave use by themselves (IsBeingUsed turns false). Pick never
    /// fails: with every item in use it creates one more.
    /// </summary>
    public class Pool<T> where T : class, IPoolable
    {
        private readonly Func<T> _factory;
        private readonly List<T> _items;

        public Pool(Func<T> factory, int capacity)
        {
            _factory = factory;
            _items = new List<T>(capacity);
            for (var i = 0; i < capacity; i++)
            {
                _items.Add(Create());
            }
        }

        private T Create()
        {
            T item = _factory();
            item.Init();
            return item;
        }

        public T Pick()
        {
            T item = _items.Find(i => !i.IsBeingUsed());
            if (item == null)
            {
                item = Create();
                _items.Add(item);
            }

            item.PickFromPool();
            return item;
        }

        public void Reset()
        {
            foreach (T item in _items)
            {
                item.Reset();
            }
        }
    }
}
