/*
 * Serializable booster record keyed by the inherited Id, pairing an icon sprite and display
 * strings with a BoosterType, a numeric value, a duration and a big-integer amount.
 */
using System;
using GalaxyMerge.Model;
using UnityEngine;

namespace GalaxyMerge.Configs
{
    [Serializable]
    public class BoosterConfig : Config
    {
        public Sprite Icon;
        public float Value;
        public int Duration;
        public SerializedBigInteger Amount;
        public string Name;
        public string Desc;
        public string DurationUnitName;
        public BoosterType Type;
        public int Spawnable;
    }
}
