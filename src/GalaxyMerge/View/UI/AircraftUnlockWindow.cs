/*
 * Window that opens itself whenever AircraftController reports a newly unlocked aircraft. It shows
 * the new aircraft, the previous level's sprite in two slots and the next level's locked sprite,
 * and it blocks dragging on the merger while open. Starting to hide fades every sprite out over
 * about half a second, and OnHide gives dragging back.
 */
using System;
using System.Collections;
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using SwiftGoogleSheetParser;
using UnityEngine;

namespace GalaxyMerge.View.UI
{
    public class AircraftUnlockWindow : Window
    {
        [SerializeField] private AircraftStatsPanel _stats;
        [SerializeField] private SpriteRenderer[] aircrafts;


        protected override Type GetWindowType()
        {
            return typeof(AircraftUnlockWindow);
        }

        /// <summary>
        /// The aircrafts array needs at least four renderers: slot 0 is the new aircraft, slots 1
        /// and 2 the previous level, slot 3 the next level.
        /// </summary>
        public void Show(AircraftConfig aircraftConfig)
        {
            AircraftController.Instance.Merger.CanDrag = false;
            // Alpha is reset to 1 because the fade from the last hide left the sprites
            // transparent.
            foreach (var aircraft in aircrafts)
            {
                aircraft.color = aircraft.color.SetAlpha(1f);
            }

            _stats.SetUp(aircraftConfig);
            aircrafts[0].sprite = AircraftController.Instance.GetPrefab(aircraftConfig).BigSprite;
            var prevConfig = SheetDictionarySingleton<AircraftConfig, AircraftConfigManager>.Instance.GetByLevel(aircraftConfig.Level - 1);
            aircrafts[1].sprite = AircraftController.Instance.GetPrefab(prevConfig).BigSprite;
            aircrafts[2].sprite = AircraftController.Instance.GetPrefab(prevConfig).BigSprite;
            // At MaxLevel there is no next level, so slot 3 is hidden instead of being looked up.
            if (aircraftConfig.Level == GlobalConfigManager.Main.MaxLevel)
            {
                aircrafts[3].gameObject.SetActive(false);
            }
            else
            {
                aircrafts[3].gameObject.SetActive(true);
                var nextConfig = SheetDictionarySingleton<AircraftConfig, AircraftConfigManager>.Instance.GetByLevel(aircraftConfig.Level + 1);
                aircrafts[3].sprite = AircraftController.Instance.GetPrefab(nextConfig).LockedSprite;
            }

            Show();
            SoundManager.Instance.PlaySound("newUnlock");
        }

        protected override void OnHide()
        {
            base.OnHide();
            AircraftController.Instance.Merger.CanDrag = true;
        }

        public override void OnStartHiding()
        {
            base.OnStartHiding();
            StartCoroutine(Hiding());
        }

        private IEnumerator Hiding()
        {
            var alpha = 1f;
            while (alpha > 0f)
            {
                foreach (var aircraft in aircrafts)
                {
                    aircraft.color = aircraft.color.SetAlpha(alpha);
                }

                // Each frame takes deltaTime / 0.5 off the alpha, so it reaches zero in about 0.5
                // s; at 60 fps each frame subtracts about 0.033, which takes around 30 frames.
                alpha -= Time.deltaTime / 0.5f;
                yield return null;
            }
        }

        protected override void Init()
        {
            base.Init();
            // Subscribing here makes every unlock event open this window.
            AircraftController.Instance.OnNewAircraftUnlocked += Show;
        }
    }
}
