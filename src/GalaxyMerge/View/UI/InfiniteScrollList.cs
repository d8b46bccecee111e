/*
 * A MonoBehaviour that holds a serialized ItemHolder prefab reference, assigned in the Unity
 * inspector.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GalaxyMerge.View.UI
{
    public class InfiniteScrollList : MonoBehaviour
    {
        [SerializeField]
        private ItemHolder _itemHolderPrefab;

        private void Update()
        {

        }

        private void CheckScroll()
        {

        }
    }
}
