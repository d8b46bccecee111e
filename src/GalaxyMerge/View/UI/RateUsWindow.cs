/*
 * Rate-us prompt with five tappable stars. Init builds the stars and, three seconds later,
 * subscribes to the aircraft unlock window's close event. After an unlock, the prompt appears when
 * the highest aircraft level is 10, 15 or 20 and the app is not yet marked rated. Four or five
 * stars open the app's store page and mark it rated, while fewer stars just close the window. Each
 * hide and each vote sends an analytics event.
 */
using GalaxyMerge.Managers;
using GalaxyMerge.Profile;
using GalaxyMerge.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GalaxyMerge.View.UI
{
    public class RateUsWindow : Window
    {
        [SerializeField] private GameObject _starPrefab;
        [SerializeField] private Transform _starHolder;

        private List<Star> _stars = new List<Star>();
        private int _selectedStar = -1;

        protected override Type GetWindowType()
        {
            return typeof(RateUsWindow);
        }

        protected override void Init()
        {
            base.Init();

            for (int i = 0; i < 5; i++)
            {
                // Each copy's Star component sits on the copy's first child.
                var star = Instantiate(_starPrefab, _starHolder).transform.GetChild(0).GetComponent<Star>();
                _stars.Add(star);
                star.Index = i;
                star.StarImage.sprite = star.EmptyStar;
            }

            // The prefab reference is deactivated once the five copies exist.
            _starPrefab.gameObject.SetActive(false);

            Invoke("DelayBeforeSubscribing", 3);
        }

        private void DelayBeforeSubscribing()
        {
            Get<AircraftUnlockWindow>().OnWindowClosed += OnNewAircraftUnlock;
        }

        private void OnNewAircraftUnlock()
        {
            var level = ShopData.Data.HighestAircraftLevel;
            
            switch(level)
            {
                case 10:
                case 15:
                case 20:
                    if (GlobalData.Data.RatedApp == false)
                    {
                        Show();
                    }
                    break;
            }
        }

        protected override void OnShow()
        {
            base.OnShow();
        }

        protected override void OnHide()
        {
            base.OnHide();
            AnalyticsManager.Instance.SendEventRateUs("ClosedWindow");
        }

        public void OnStarPress(Star star)
        {
            _selectedStar = star.Index;
            for (int i = 0; i < 5; i++)
            {
                // Fills every star up to and including the pressed one, so pressing index 2 fills
                // three stars.
                _stars[i].StarImage.sprite = i <= _selectedStar ? _stars[i].FullStar : _stars[i].EmptyStar;
            }
        }

        public void OnVoteButton()
        {
            if (_selectedStar == -1)
            {
                return;
            }

            // _selectedStar is zero-based, so adding one gives the star count.
            if (_selectedStar + 1 < 4)
            {
                Hide();
            }
            if(_selectedStar + 1 >= 4)
            {
                Vote();
                Hide();
            }

            // Sent after Hide, whose own ClosedWindow event goes first. The value is the
            // zero-based index, so four stars sends "3".
            AnalyticsManager.Instance.SendEventRateUs(_selectedStar.ToString());
        }

        private void Vote()
        {
            // Opens the store page for this app's identifier, then records the rating flag and
            // saves it.
            Application.OpenURL("https://play.google.com/store/apps/details?id=" + Application.identifier);
            GlobalData.Data.RatedApp = true;
            GlobalData.Save();
        }
    }
}
