using System;
using UnityEngine;

namespace GalaxyMerge.Utils
{
    [Serializable]
    public class FloatRange
    {
        public float Min;
        public float Max;

        public float Random => UnityEngine.Random.Range(Min, Max);

        public float Evaluate(float t)
        {
            return Mathf.Lerp(Min, Max, t);
        }
    }
}
