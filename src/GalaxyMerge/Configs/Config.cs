/*
 * Abstract base for config records; UniqueId simply returns the public Id field.
 */
using SwiftGoogleSheetParser;
using UnityEngine;

namespace GalaxyMerge.Configs
{
    public abstract class Config : IUniqueItem
    {
        public string Id;

        public string UniqueId => Id;
    }
}
