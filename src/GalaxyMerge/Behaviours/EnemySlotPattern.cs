/*
 * A formation that collects every EnemySlotBehaviour among its children once in Awake, in
 * hierarchy order.
 */
using GalaxyMerge.Configs;
using GalaxyMerge.Managers;
using UnityEngine;

namespace GalaxyMerge.Behaviours
{
    public class EnemySlotPattern : MonoBehaviour
    {
        public EnemySlotBehaviour[] Slots { get; private set; }

        private void Awake()
        {
            Slots = GetComponentsInChildren<EnemySlotBehaviour>();
        }
    }
}
