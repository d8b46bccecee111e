/*
 * Runs the settings panel. Two sliders show the saved sound and music flags as 0 or 1, and a third
 * counts restart presses. The toggle and contact handlers save settings or leave the window.
 * AddCheatNum keeps a running sum that unlocks the cheats button and dev mode when it reaches
 * requiredSum, and OnHide clears that sum.
 */
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Profile;
using GalaxyMerge.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace GalaxyMerge.View.UI
{
    public class SettingsWindow : Window
    {
        /// <summary>
        /// These sliders only display state: SetSliders overwrites them from SettingsData on show,
        /// on hide and after each toggle, so values the player drags do not persist.
        /// </summary>
        [SerializeField] private Slider _soundSlider,
                                        _musicSlider,
                                        _resetSlider;

        [SerializeField] private GameObject cheatsButton;

        /// <summary>
        /// AddCheatNum checks for an exact match, so once currentSum passes this value it cannot
        /// match again until OnHide sets it back to 0.
        /// </summary>
        private int requiredSum = 259;
        private int currentSum;

        protected override System.Type GetWindowType()
        {
            return typeof(SettingsWindow);
        }

        protected override void OnShow()
        {
            base.OnShow();

            SetSliders();
            if (GlobalController.Instance.UseDev)
            {
                cheatsButton.SetActive(true);
            }
        }

        protected override void OnHide()
        {
            SetSliders();
            base.OnHide();
            currentSum = 0;
        }

        private void SetSliders()
        {
            _musicSlider.value = SettingsData.Data.EnableMusic ? 1 : 0;
            _soundSlider.value = SettingsData.Data.EnableSound ? 1 : 0;
            _resetSlider.value = 0;
        }

        public void OnRestartClick()
        {
            // Each press adds 1, and SetSliders sets the value back to 0 on show and hide. Only
            // the tenth press within one opening (value 10) gets past the check below.
            _resetSlider.value++;

            if (_resetSlider.value < 10)
            {
                return;
            }

            PlayerPrefs.SetInt("wipe", 1);
            Hide();
            StartCoroutine(RestartingScene());
            Application.Quit();
        }

        public void OnContactClick()
        {
            Hide();
            SendEmail();
        }

        public void OnDevelopersClick()
        {
            Hide();
            Show<CreditsWindow>();
        }

        public void ToggleSound()
        {
            // The order is flip, persist, refresh the readout, then let SoundManager apply the new
            // state. ToggleMusic follows the same order.
            SettingsData.Data.EnableSound = !SettingsData.Data.EnableSound;
            SettingsData.Save();
            SetSliders();
            SoundManager.Instance.CheckSound();
        }

        private void SendEmail()
        {
            Application.OpenURL("mailto:" + GlobalConfigManager.Main.ContactEmail);
        }

        public void ToggleMusic()
        {
            SettingsData.Data.EnableMusic = !SettingsData.Data.EnableMusic;
            SettingsData.Save();
            SetSliders();
            MusicManager.Instance.CheckMusic();
        }

        /// <summary>
        /// Waits for scene 0 to finish loading, then half a second more, and then passes
        /// GlobalController.Instance.Init to LoadingManager.StartLoading.
        /// </summary>
        private System.Collections.IEnumerator RestartingScene()
        {
            AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(0);

            yield return asyncLoad;

            yield return new WaitForSeconds(0.5f);
            LoadingManager.StartLoading(GlobalController.Instance.Init);
        }

        public void AddCheatNum(int num)
        {
            currentSum += num;
            
            if (currentSum == requiredSum)
            {
                cheatsButton.SetActive(true);
                GlobalController.Instance.UseDev = true;
            }
        }
    }
}
