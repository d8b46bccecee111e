/*
 * Serializable daily-login reward record keyed by Id, holding a day number, a RewardType, an
 * amount, a reward id, a description and two prefabs.
 */
using System;
using UnityEngine;

namespace GalaxyMerge.Configs
{
    [Serializable]
    public class DailyLoginConfig : Config
    {
        public int Day;
        public RewardType RewardType;
        public float Amount;
        public string RewardId;
        public string Description;
        public GameObject Prefab;
        public GameObject PrefabWithEffect;
    }
}
