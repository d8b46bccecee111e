using System;
using UnityEngine;

namespace GalaxyMerge.Utils
{
    [Serializable]
    public class RandomFloat
    {
        public float Min;
        public float Max;

        public float Value => UnityEngine.Random.Range(Min, Max);
    }
}
