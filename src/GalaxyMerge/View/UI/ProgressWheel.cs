/*
 * Draws a vertical column of wave-number items that scrolls as the current wave progresses. Init
 * clones the item prefab into evenly spaced slots. Prepare subscribes to WaveController events. On
 * each wave start, the items are relabelled around the current wave and marked as boss or regular.
 * DoUpdate, called per frame by the controller, fades each item by height and slides it toward its
 * rest position minus the wave progress. Init must run before the first wave starts, because
 * OnWaveStarted and DoUpdate read _items.
 */
using System.Collections;
using System.Collections.Generic;
using System.Numerics;
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Profile;
using GalaxyMerge.Utils;
using SwiftGoogleSheetParser;
using TMPro;
using UnityEngine;

namespace GalaxyMerge.View.UI
{
    public class ProgressWheel : MonoBehaviour, IGlobalControllerListener
    {
        [SerializeField]
        private int _amount = 5;

        [SerializeField]
        private float _gap = 1;

        [SerializeField]
        private AnimationCurve _alphaCurve;

        [SerializeField]
        private ProgressWheelItem _itemPrefab;

        [SerializeField]
        private ParticleSystem _newWaveEffect;

        private ProgressWheelItem[] _items;
        private bool _hasBeenSetUp;
        private float _waveProgress;

        public void SaveProfile()
        {
        }

        public void Init(GlobalController controller)
        {
            _items = new ProgressWheelItem[_amount];

            for (int i = 0; i < _amount; i++)
            {
                var item = Instantiate(_itemPrefab);
                item.Init();
                item.transform.SetParent(transform);
                item.SetAlpha(0);

                // Item i rests at y = i * _gap. YPos stores that rest height so the scroll can
                // return to it each wave.
                item.transform.localPosition = new Vector3(0, i * _gap);
                item.YPos = item.transform.localPosition.y;
                _items[i] = item;
            }

            foreach (ProgressWheelItem item in _items)
            {
                item.Init();
            }

            // The prefab object is hidden after cloning so only the clones show.
            _itemPrefab.gameObject.SetActive(false);
        }

        public void Prepare()
        {
            WaveController.Instance.OnWaveStarted += OnWaveStarted;
            WaveController.Instance.OnWaveProgressChanged += OnWaveProgressChanged;

            // DoUpdate does nothing until the first OnWaveStarted has labelled the items.
            _hasBeenSetUp = false;
        }

        private void OnWaveProgressChanged(float progress)
        {
            _waveProgress = progress;
        }

        private List<WaveConfig> GetWaves()
        {
            return WaveConfigManager.Instance.Items;
        }

        private void OnWaveStarted(Wave wave)
        {
            var waves = GetWaves();
            var currentWave = (int)WaveData.Data.CurrentWave.GetValue();
            var currentConfigIndex = WaveData.Data.WaveIndex;

            // Labels seven slots with waves currentWave-3 through currentWave+3, so _items must
            // hold at least seven. With currentWave 10, the slots get 7 to 13, which display as 8
            // to 14. Early waves give negative numbers, and those slots stay hidden.
            for (int i = currentWave - 3, j = 0; i < currentWave + 4; i++)
            {
                var item = _items[j++];
                item.transform.localPosition = new Vector3(0, item.YPos, 0);
                item.SetUp(i);
            }

            // Boss marking uses the config index, not the wave number. A slot is a boss when its
            // index is the last config or -1.
            for (int i = currentConfigIndex - 3, j = 0; i < currentConfigIndex + 4; i++)
            {
                var item = _items[j++];
                item.SetAsBoss(i == waves.Count - 1 || i == -1);
            }

            _hasBeenSetUp = true;
            _waveProgress = 0;
            _newWaveEffect.Play(true);
            StartCoroutine(StopWaveEffect());
        }

        private IEnumerator StopWaveEffect()
        {
            var time = 0.0f;

            // Stops the effect after 1.5 seconds of scaled time.
            while (time < 1.5f)
            {
                time += Time.deltaTime;
                yield return null;
            }

            _newWaveEffect.Stop(true);
        }

        public void DoUpdate()
        {
            // Holding Space runs the whole game at five times normal speed.
            Time.timeScale = Input.GetKey(KeyCode.Space) ? 5 : 1;
            
            if (!_hasBeenSetUp)
            {
                return;
            }
            
            foreach (var progressWheelItem in _items)
            {
                // Slots for negative wave numbers are skipped, so they stay at zero alpha.
                if (progressWheelItem.Number < 0)
                {
                    continue;
                }
                
                // Height is remapped from 0 to (count-1)*_gap onto 0 to 1 before sampling the
                // alpha curve, so fading depends only on the slot's position in the column.
                progressWheelItem.SetAlpha(_alphaCurve.Evaluate(progressWheelItem.transform.localPosition.y.Remap(0, (_items.Length - 1) * _gap, 0, 1)));
                // At progress 1, each item moves one gap below its rest height, which brings the
                // next wave into the current slot. The Lerp factor of 5*deltaTime eases the
                // movement.
                progressWheelItem.transform.localPosition = new Vector3(0, Mathf.Lerp(progressWheelItem.transform.localPosition.y, progressWheelItem.YPos - (_waveProgress * _gap), Time.deltaTime * 5f));
            }
        }
    }
}
