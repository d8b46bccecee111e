/*
 * Declares a singleton behaviour with no members of its own, so it has only what
 * SingletonBehaviour provides.
 */
using GalaxyMerge.Utils;
using UnityEngine;

namespace GalaxyMerge.Controllers
{
    public class SlotController : SingletonBehaviour<SlotController>
    {
    }
}
