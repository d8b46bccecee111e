/*
 * Popup that shows one reward. ShowReward creates the given prefab under _holder, or the gem
 * prefab when none is passed, sets the title and text and shows the window. OnHide destroys the
 * latest created instance before the base hide runs.
 */
using System;
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Profile;
using TMPro;
using UnityEngine;

namespace GalaxyMerge.View.UI
{
    public class DailyRewardWindow : Window
    {
        [SerializeField] private TMP_Text _title;
        [SerializeField] private TMP_Text _desc;
		[SerializeField] private Transform _holder;

		/// <summary>
		/// Holds only the instance from the most recent ShowReward call.
		/// </summary>
		private GameObject _rewardGO;
        [SerializeField]
        private GameObject _gemPrefab;

        protected override Type GetWindowType()
        {
            return typeof(DailyRewardWindow);
        }

        public void ShowReward(string titleText, string descText, GameObject rewardPrefab)
        {
            if(rewardPrefab != null)
            {
                _rewardGO = Instantiate(rewardPrefab, _holder);
            }
            else
            {
                _rewardGO = Instantiate(_gemPrefab, _holder);
            }
            _title.text = titleText;
            _desc.text = descText;
            Show();
        }

        protected override void OnHide()
        {
            if (_rewardGO != null)
            {
                Destroy(_rewardGO);
            }

            base.OnHide();
		}

    }
}
