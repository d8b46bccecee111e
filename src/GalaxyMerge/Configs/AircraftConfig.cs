/*
 * Serializable data record for one aircraft, with its keyed Id inherited from Config. It holds the
 * aircraft's level, name, big-integer prices and DPS, firing and crit floats, and two integer
 * flags.
 */
using System;
using GalaxyMerge.Model;
using UnityEngine;

namespace GalaxyMerge.Configs
{
    [Serializable]
    public class AircraftConfig : Config
    {
        public int Level;
        public string AircraftName;
        public SerializedBigInteger GoldPrice;
        public SerializedBigInteger GemPrice;
        public float FireRate;
        public float ProjectileSpeed;
        public SerializedBigInteger DPS;
        public float PriceMultiplier;
        public float CritChance;
        public float CritAmount;
        public int FreeAircraft;
        public int SuggestedAircraft;
    }
}
