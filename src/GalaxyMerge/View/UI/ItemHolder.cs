/*
 * Abstract base for components that fill themselves from an untyped item passed to SetUp.
 */
using GalaxyMerge.Configs;
using GalaxyMerge.Managers;
using GalaxyMerge.Utils;
using UnityEngine;

namespace GalaxyMerge.View.UI
{
    public abstract class ItemHolder : MonoBehaviour
    {
        public abstract void SetUp(object item);
    }
}
