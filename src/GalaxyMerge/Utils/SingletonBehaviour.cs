/*
 * One live instance per type: Awake stores it, and Instance finds it lazily (inactive objects
 * included) when it is read before that Awake ran or after the stored one was destroyed.
 */
using UnityEngine;

namespace GalaxyMerge.Utils
{
    public abstract class SingletonBehaviour<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>(true);
                }

                return _instance;
            }
        }

        protected virtual void Awake()
        {
            _instance = this as T;
        }
    }
}
