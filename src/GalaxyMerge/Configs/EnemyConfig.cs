/*
 * Serializable enemy record; WaveController scales each spawn's share of the wave HP by
 * HpCoefficient.
 */
using System;
using UnityEngine;

namespace GalaxyMerge.Configs
{
    [Serializable]
    public class EnemyConfig : Config
    {
        public float HpCoefficient;
        public float ProjectileSpeed;
        public float FireRate;
    }
}
