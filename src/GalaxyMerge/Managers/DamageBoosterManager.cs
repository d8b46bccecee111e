/*
 * Runs the damage booster as a countdown that DoUpdate steps each frame and turns into a damage
 * multiplier of 1, 2 or 3. Raising the public CurrentTime above zero is what starts the booster,
 * and Init resets both values. Listeners get two events: one fires every frame while time remains,
 * the other only when the multiplier changes.
 */
using System;
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Profile;
using GalaxyMerge.Utils;
using SwiftGoogleSheetParser;
using UnityEngine;

namespace GalaxyMerge.Managers
{
    public class DamageBoosterManager : SingletonBehaviour<DamageBoosterManager>, IGlobalControllerListener
    {
        public float CurrentTime;
        public float CurrentMultiplier;

        public void Init(GlobalController controller)
        {
            CurrentTime = 0f;
            CurrentMultiplier = 1f;
        }

        public void DoUpdate()
        {
            if (CurrentTime > 0)
            {
                CurrentTime -= Time.deltaTime;
                OnDamageBoosterTimeChange?.Invoke();

                // Trace with DamageBoosterMultiplyTime 60 and CurrentTime 90: this frame goes from
                // 1 to 2, the next frame to 3 because 90 exceeds 60, back to 2 once the timer
                // drops below 60, and to 1 after it reaches zero.
                if (CurrentMultiplier == 1f)
                {
                    CurrentMultiplier = 2f;
                    OnDamageBoosterUpdated?.Invoke();
                }
                else if (CurrentTime > GlobalConfigManager.Main.DamageBoosterMultiplyTime && CurrentMultiplier == 2f)
                {
                    CurrentMultiplier = 3f;
                    OnDamageBoosterUpdated?.Invoke();
                }
                else if (CurrentMultiplier == 3f && CurrentTime < GlobalConfigManager.Main.DamageBoosterMultiplyTime)
                {
                    CurrentMultiplier = 2f;
                    OnDamageBoosterUpdated?.Invoke();
                }
            }
            else
            {
                if (CurrentMultiplier != 1f)
                {
                    CurrentMultiplier = 1f;
                    OnDamageBoosterUpdated?.Invoke();
                }
            }
        }

        public event Action OnDamageBoosterTimeChange;
        public event Action OnDamageBoosterUpdated;

        public void Prepare()
        {
        }

        public void SaveProfile()
        {
        }
    }
}
