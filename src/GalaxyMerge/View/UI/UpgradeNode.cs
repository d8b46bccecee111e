/*
 * Marks one level pip on an upgrade entry as filled or empty.
 */
using GalaxyMerge.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace GalaxyMerge.View.UI
{
    public class UpgradeNode : MonoBehaviour
    {
        [SerializeField]
        private GameObject _upgraded;

        private void OnValidate()
        {
            // Runs in the editor and requires a child named "upgraded"; without it, .gameObject
            // throws.
            _upgraded = transform.Find("upgraded").gameObject;
        }

        public void SetUpgraded(bool upgraded)
        {
            _upgraded.SetActive(upgraded);
        }
    }
}
