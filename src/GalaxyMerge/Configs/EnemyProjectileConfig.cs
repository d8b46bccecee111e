/*
 * Serializable enemy projectile record that adds no fields beyond the inherited Id.
 */
using System;

namespace GalaxyMerge.Configs
{
    [Serializable]
    public class EnemyProjectileConfig : Config
    {
    }
}
