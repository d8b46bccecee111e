/*
 * Builds an AircraftSlot in Awake from the object's position, with Rank shifted up by 20 (Rank 3
 * becomes 23) and EnemyIndex set to -1.
 */
using UnityEngine;
using ZalraTia;
using GalaxyMerge.Managers;
using GalaxyMerge.Configs;
using GalaxyMerge.Visuals;

namespace GalaxyMerge.Behaviours
{
    public class AircraftSlotBehaviour : MonoBehaviour
    {
        public int Rank;

        public AircraftSlot Slot;

        private void Awake()
        {
            Slot = new AircraftSlot
            {
                Point = transform.position,
                Rank = Rank + 20,
                EnemyIndex = -1,
            };
        }
    }
}
