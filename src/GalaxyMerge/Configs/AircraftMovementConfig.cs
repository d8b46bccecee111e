/*
 * Serializable movement settings record keyed by Id; Inertia and DeviationOffset start at 2 unless
 * the deserializer overwrites them.
 */
using System;
using UnityEngine;

namespace GalaxyMerge.Configs
{
    [Serializable]
    public class AircraftMovementConfig : Config
    {
        public float Acceleration;
        public Vector2 Deviation;
        public float MaxSpeed;
        public float Inertia = 2;
        public float DeviationOffset = 2;
    }
}
