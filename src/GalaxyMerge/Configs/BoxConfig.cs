/*
 * Serializable box record that implements IUniqueItem itself instead of deriving from Config,
 * exposing its own Id as UniqueId.
 */
using System;
using UnityEngine;

namespace GalaxyMerge.Configs
{
    [Serializable]
    public class BoxConfig : SwiftGoogleSheetParser.IUniqueItem
    {
        public string Id;

        public string UniqueId => Id;

        public int AddedLvl;

        public float BonusChance;
        
        public int BonusRange;

        public Sprite BoxSprite;
    }
}
