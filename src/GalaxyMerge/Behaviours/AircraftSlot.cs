using System;
using UnityEngine;

namespace GalaxyMerge.Behaviours
{
    /// <summary>
    /// One place in the fighting formation: enemy-attack slots have Rank 0..n and EnemyIndex set,
    /// formation slots a higher Rank and EnemyIndex -1.
    /// </summary>
    [Serializable]
    public class AircraftSlot
    {
        public Vector2 Point;
        public int Rank;
        public int EnemyIndex;
    }
}
