/*
 * Plays looping battle music and crossfades to boss music and back using two audio sources: source
 * 1 carries the main track and source 2 the transition clip. OnBossBegin and OnBossEnd each start
 * a coroutine that fades source 1 out while source 2 fades in, swaps the main clip, then fades
 * back. CheckMusic applies the music setting by enabling or disabling both sources. Start calls it
 * once, after battle music has started.
 */
using System.Collections;
using GalaxyMerge.Profile;
using GalaxyMerge.Utils;
using UnityEngine;

namespace GalaxyMerge.Managers
{
    public class MusicManager : SingletonBehaviour<MusicManager>
    {
        [SerializeField]
        private AudioSource _source1;
        [SerializeField]
        private AudioSource _source2;
        /// <summary>
        /// Top volume for both sources; fade speeds scale with it.
        /// </summary>
        [SerializeField]
        private float _maxVolume = 0.2f;
        [SerializeField]
        private AudioClip _battleMusic;
        [SerializeField]
        private AudioClip _transitionMusic;
        [SerializeField]
        private AudioClip _bossMusic;

        private void Start()
        {
            PlayMusic(_battleMusic, _source1);
            
            _source1.loop = true;
            _source2.loop = false;
            _source1.volume = _maxVolume;
            _source2.volume = _maxVolume;
            
            CheckMusic();
        }

        public void OnBossBegin()
        {
            StartCoroutine(TransitToBoss());
        }

        public void OnBossEnd()
        {
            StartCoroutine(TransitFromBoss());
        }

        private void PlayMusic(AudioClip clip, AudioSource source)
        {
            source.clip = clip;
            source.Play();
        }

        public void CheckMusic()
        {
            _source1.enabled = ProfileNode<SettingsData.BasicDataContainer, SettingsData>.Data.EnableMusic;
            _source2.enabled = ProfileNode<SettingsData.BasicDataContainer, SettingsData>.Data.EnableMusic;
        }

        private IEnumerator TransitToBoss()
        {
            _source2.clip = _transitionMusic;
            _source2.Play();
            _source2.volume = 0;
            _source1.volume = _maxVolume;

            // Each frame moves the volume by deltaTime times _maxVolume, so every fade lasts about
            // one second whatever the maximum is: at 0.2 and 60 fps a step is about 0.0033, and a
            // fade takes about 60 frames.
            while (_source1.volume > 0)
            {
                _source1.volume -= Time.deltaTime * _maxVolume;
                _source2.volume += Time.deltaTime * _maxVolume;
                // Only the rising source is clamped; the loop ends as soon as source 1 reaches
                // silence.
                if (_source2.volume > _maxVolume) _source2.volume = _maxVolume;
                yield return null;
            }
            
            _source1.clip = _bossMusic;
            _source1.Play();
            while (_source1.volume < _maxVolume)
            {
                _source1.volume += Time.deltaTime * _maxVolume;
                _source2.volume -= Time.deltaTime * _maxVolume;
                yield return null;
            }

            // Boss music started with the loop flag still set from Start; clearing it here lets
            // the boss clip stop at the end of its current pass.
            _source1.loop = false;
            yield return null;
        }

        private IEnumerator TransitFromBoss()
        {
            _source2.clip = _transitionMusic;
            _source2.Play();
            _source2.volume = 0;
            _source1.volume = _maxVolume;

            while (_source1.volume > 0)
            {
                _source1.volume -= Time.deltaTime * _maxVolume;
                _source2.volume += Time.deltaTime * _maxVolume;
                if (_source2.volume > _maxVolume) _source2.volume = _maxVolume;
                yield return null;
            }

            // Holds for two seconds with only the transition clip audible before battle music
            // fades back in.
            var time = 0f;
            while (time < 2f)
            {
                time += Time.deltaTime;
                yield return null;
            }
            
            _source1.clip = _battleMusic;
            _source1.loop = true;
            _source1.Play();
            while (_source1.volume < _maxVolume)
            {
                _source1.volume += Time.deltaTime * _maxVolume;
                _source2.volume -= Time.deltaTime * _maxVolume;
                yield return null;
            }
            yield return null;
        }
    }
}
