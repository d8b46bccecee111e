/*
 * Watches for player inactivity while the assist is enabled and no window is open. After six
 * seconds without input it shows one hint animation. Hints are tried in priority order: drag two
 * same-level unactivated aircraft together, drag an unactivated aircraft to the battle point, or
 * tap the buy button when a suggested purchase is available. The idle timer resets on every
 * attempt, so a hint repeats every six idle seconds.
 */
using GalaxyMerge.Behaviours;
using GalaxyMerge.Utils;
using GalaxyMerge.View.UI;
using ZalraTia;
using UnityEngine;

namespace GalaxyMerge.Controllers
{
    public class IngameAssistLogic : SingletonController<IngameAssistLogic>
    {
        /// <summary>
        /// World position that the activate hint drags an aircraft toward.
        /// </summary>
        private readonly Vector3 _battlePoint = new Vector3(0, 4, 0);

        private float _inactiveTimer;
        private bool _activated;

        private void Update()
        {
            // While the assist is disabled or a window is open, the timer neither advances nor
            // resets; it keeps its value until checking resumes.
            if (!_activated || HasActiveWindows())
            {
                return;
            }

            _inactiveTimer += Time.deltaTime;

            // Input.anyKey stays true while any key or mouse button is held, so a held input keeps
            // the idle time at zero.
            if (Input.anyKey)
            {
                _inactiveTimer = 0;
            }

            if (_inactiveTimer >= 6)
            {
                Assist();
            }
        }

        private bool HasActiveWindows()
        {
            return Utils.SingletonBehaviour<WindowsManager>.Instance.AnyWindowsActive();
        }

        public void ActivateAssistLogic(bool activate)
        {
            _activated = activate;
        }

        private void Assist()
        {
            // The timer resets before the checks, so the next hint waits another six seconds even
            // when no hint applies.
            _inactiveTimer = 0;

            if (CanMerge())
            {
                return;
            }

            if (CanActivate())
            {
                return;
            }

            if (CanBuySuggested())
            {
                return;
            }
        }

        private bool CanMerge()
        {
            // The nested loop visits each pair in both orders and uses the first match in list
            // order. The inequality check stops an aircraft from being paired with itself.
            foreach (var aircraft1 in AircraftController.Instance.Aircrafts)
            {
                foreach (var aircraft2 in AircraftController.Instance.Aircrafts)
                {
                    if (!aircraft1.IsActivated && !aircraft2.IsActivated && aircraft1 != aircraft2 && aircraft1.Level == aircraft2.Level)
                    {
                        AssistMerge(aircraft1, aircraft2);
                        return true;
                    }
                }
            }

            return false;
        }

        private void AssistMerge(AircraftBehaviour aircraft1, AircraftBehaviour aircraft2)
        {
            SingletonBehaviour<TutorialController>.Instance.ShowFingerDragAnim(aircraft1.transform, aircraft2.transform.position, 3, false);
        }

        /// <summary>
        /// Only reached when no merge pair exists; picks the first unactivated aircraft in list
        /// order.
        /// </summary>
        private bool CanActivate()
        {
            foreach (var aircraft in AircraftController.Instance.Aircrafts)
            {
                if (!aircraft.IsActivated)
                {
                    AssistActivate(aircraft);
                    return true;
                }
            }

            return false;
        }

        private void AssistActivate(AircraftBehaviour aircraft)
        {
            SingletonBehaviour<TutorialController>.Instance.ShowFingerDragAnim(aircraft.transform, _battlePoint, 3, false);
        }

        private bool CanBuySuggested()
        {
            // Lowest priority hint; used only when no merge or activation hint applied.
            if (MergeController.Instance.CanBuySuggested)
            {
                AssistBuySuggested();
                return true;
            }

            return false;
        }

        private void AssistBuySuggested()
        {
            SingletonBehaviour<TutorialController>.Instance.ShowFingerClickAnim(MergeController.Instance.BuyButton.transform, 2, false);
        }
    }
}
