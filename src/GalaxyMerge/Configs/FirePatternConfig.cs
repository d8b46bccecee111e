/*
 * Serializable fire pattern record carrying only the Id inherited from Config.
 */
using System;
using UnityEngine;

namespace GalaxyMerge.Configs
{
    [Serializable]
    public class FirePatternConfig : Config
    {
    }
}
