/*
 * Collects every AircraftSlotBehaviour under this object in Awake and keeps them in Slots, sorted
 * by ascending Rank so index 0 has the lowest rank.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GalaxyMerge.Behaviours
{
    public class AircraftSlotArrangement : MonoBehaviour
    {
        public List<AircraftSlotBehaviour> Slots { get; private set; }

        private void Awake()
        {
            Slots = new List<AircraftSlotBehaviour>(GetComponentsInChildren<AircraftSlotBehaviour>());
            Slots.Sort((s1, s2) => s1.Rank.CompareTo(s2.Rank));
        }
    }
}
