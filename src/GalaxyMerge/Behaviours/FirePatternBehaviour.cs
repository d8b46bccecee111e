/*
 * Pooled object for a FirePatternConfig, holding fire-direction transforms set in the inspector;
 * Init adds nothing beyond the base setup.
 */
using GalaxyMerge.Configs;
using GalaxyMerge.Utils;
using UnityEngine;

namespace GalaxyMerge.Behaviours
{
    public class FirePatternBehaviour : PooledBehaviour<FirePatternConfig>
    {
        [SerializeField] private Transform[] _fireDirections = null;

        public override void Init()
        {
            base.Init();
        }
    }
}
