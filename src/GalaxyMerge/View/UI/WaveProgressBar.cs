/*
 * Progress bar for the current wave that eases toward the latest progress WaveController reports.
 * Awake subscribes to the controller's events: a progress change sets the target, while start,
 * completion and failure snap both the bar and the target to zero. Update moves the bar part of
 * the way toward the target each frame.
 */
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using TMPro;
using UnityEngine;

namespace GalaxyMerge.View.UI
{
    public class WaveProgressBar : MonoBehaviour
    {
        [SerializeField] private ProgressBar _bar;
        [SerializeField] private TextMeshProUGUI _waveText;

        private float _targetProgress;

        private void Awake()
        {
            _waveText.text = "";
            WaveController.Instance.OnWaveProgressChanged += v => { _targetProgress = v; };
            WaveController.Instance.OnWaveStarted += OnWaveStarted;
            WaveController.Instance.OnWaveCompleted += OnWaveCompleted;
            WaveController.Instance.OnWaveFailed += OnWaveFailed;

            _targetProgress = 0f;
            _bar.SetProgress(0f);
        }
        private void OnWaveCompleted(Wave wave)
        {
            _bar.SetProgress(0f);
            _targetProgress = 0f;
        }

        private void OnWaveFailed(Wave wave)
        {
            _bar.SetProgress(0f);
            _targetProgress = 0f;
        }

        private void OnWaveStarted(Wave wave)
        {
            _bar.SetProgress(0f);
            _targetProgress = 0f;
        }

        private void Update()
        {
            // Lerp with t = deltaTime × 3 closes about 5% of the gap per frame at 60 fps, so from
            // 0 toward 1 the first frame reaches 0.05. Slower frames take bigger steps, and
            // Mathf.Lerp clamps t at 1.
            _bar.SetProgress(Mathf.Lerp(_bar.Progress, _targetProgress, Time.deltaTime * 3f));
        }
    }
}
