/*
 * A formation point that an enemy steers toward, holding its rank and current occupant.
 */
using UnityEngine;

namespace GalaxyMerge.Behaviours
{
    public class EnemySlotBehaviour : MonoBehaviour
    {
        public int Rank;
        public EnemyBehaviour Enemy { get; set; }
    }
}
