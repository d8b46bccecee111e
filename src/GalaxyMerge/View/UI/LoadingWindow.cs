/*
 * Loading screen that shows the version string and a progress bar driven by LoadingManager's
 * progress events. It hides itself when loading finishes, and development builds also show a label
 * with the version.
 */
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Utils;
using System;
using System.Collections;
using TMPro;
using UnityEngine;

namespace GalaxyMerge.View.UI
{
    public class LoadingWindow : Window
    {
        [SerializeField] private ProgressBar _bar;
        [SerializeField] private TMP_Text _versionText;
        [SerializeField] private TMP_Text _devBuild;

        protected override Type GetWindowType()
        {
            return typeof(LoadingWindow);
        }

        protected override void Init()
        {
            base.Init();

            _versionText.text = Application.version + "." + GlobalConfigManager.Main.Version;
            _bar.SetProgress(0);
            LoadingManager.OnProgressChanged += _bar.SetProgress;
            LoadingManager.OnFinished += Hide;

            if (GlobalController.Instance.UseDev)
            {
                _devBuild.gameObject.SetActive(true);
                _devBuild.text = "DEVELOPMENT BUILD\nVERSION " + _versionText.text;
            }
        }

        /// <summary>
        /// Animates the bar for two seconds, then calls StartLoad. Because progress is t divided by
        /// 3, the bar reaches about 0.67 by then.
        /// </summary>
        public IEnumerator FakeLoad()
        {
            float t = 0;

            while(t < 2)
            {
                t += Time.deltaTime;

                _bar.SetProgress(t / 3);

                yield return null;
            }

            GlobalController.Instance.StartLoad();
        }
    }
}
