/*
 * Adds no members to SingletonBehaviour; the constraint ties T to the deriving controller type
 * itself.
 */
using GalaxyMerge.Utils;
using UnityEngine;

namespace GalaxyMerge.Controllers
{
    public abstract class SingletonController<T> : SingletonBehaviour<T> where T : SingletonController<T>
    {
    }
}
