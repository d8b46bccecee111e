/*
 * Exposes a shared explosion effect that BoosterController plays on taps.
 */
using GalaxyMerge.Utils;

namespace GalaxyMerge.Controllers
{
    public class EffectController : SingletonController<EffectController>
    {
        public Effect Explosion;
    }
}
