/*
 * Serializable Config subtype that adds no fields to its base.
 */
namespace GalaxyMerge.Configs
{
    [System.Serializable]
    public class ProjectileConfig : Config
    {

    }
}
